/*
 * Nine category labels numbered 0 to 8 in declaration order, so ActorItem is the default value.
 */
namespace CinemaDirector {
    public enum CutsceneItemGenre {
        ActorItem,
        AudioClipItem,
        CameraShot,
        CurveClipItem,
        GlobalItem,
        MecanimItem,
        MultiActorCurveClipItem,
        TransformItem,
        ComponentItem
    }
}
