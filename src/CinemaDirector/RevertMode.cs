/*
 * Two modes; Revert is 0 and therefore the default, and Finalize is 1.
 */
namespace CinemaDirector {
    public enum RevertMode {
        Revert,
        Finalize
    }
}
