/*
 * Public generic form that takes a typed value of T and a JsonWriter.
 */
namespace LitJson {
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
