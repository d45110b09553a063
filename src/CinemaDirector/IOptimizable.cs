/*
 * Internal contract with a settable CanOptimize flag and a parameterless Optimize method.
 */
namespace CinemaDirector {
    internal interface IOptimizable {
        // Properties
        bool CanOptimize { get; set; }

        // Methods
        void Optimize();
    }
}
