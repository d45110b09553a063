/*
 * Five genres numbered 0 to 4; GlobalTrack is zero and the default.
 */
namespace CinemaDirector {
    public enum TimelineTrackGenre {
        GlobalTrack,
        ActorTrack,
        MultiActorTrack,
        CharacterTrack,
        ShotTrack
    }
}
