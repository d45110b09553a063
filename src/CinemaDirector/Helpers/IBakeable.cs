/*
 * Internal contract with one parameterless Bake method that returns nothing.
 */
namespace CinemaDirector.Helpers {
    internal interface IBakeable {
        // Methods
        void Bake();
    }
}
