namespace CinemaDirector {
    /// <summary>
    /// One cached piece of state that IRevertable.CacheState returns. Nothing in the game implements
    /// IRevertable, so it holds nothing yet.
    /// </summary>
    public class RevertInfo {
    }
}
