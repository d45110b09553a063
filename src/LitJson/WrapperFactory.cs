/*
 * Parameterless delegate that returns a new IJsonWrapper instance on each call.
 */
namespace LitJson {
    public delegate IJsonWrapper WrapperFactory();
}
