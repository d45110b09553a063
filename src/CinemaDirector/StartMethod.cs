/*
 * OnStart is 0 and therefore the default; None is 2, not zero.
 */
namespace CinemaDirector {
    public enum StartMethod {
        OnStart,
        OnTrigger,
        None
    }
}
