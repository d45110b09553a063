/*
 * Internal contract that pairs editor-time and runtime RevertMode settings with CacheState, which
 * returns an array of RevertInfo entries.
 */
namespace CinemaDirector.Helpers {
    internal interface IRevertable {
        // Properties
        RevertMode EditorRevertMode { get; set; }
        RevertMode RuntimeRevertMode { get; set; }

        // Methods
        RevertInfo[] CacheState();
    }
}
