/*
 * Public generic delegate that converts a TJson input into a TValue result.
 */
namespace LitJson {
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);
}
