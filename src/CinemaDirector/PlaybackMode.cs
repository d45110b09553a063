/*
 * Four modes numbered 0 to 3; Disabled is zero, so it is the default.
 */
namespace CinemaDirector {
    public enum PlaybackMode {
        Disabled,
        Runtime,
        EditMode,
        RuntimeAndEdit
    }
}
