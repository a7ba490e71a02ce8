/*
 * A JSON object, the result of IJsonResult.ToObject (src/JsonWorkaround/IJsonResult.cs).
 */
namespace PelnoLor.JSON.Builder
{
    public class JsonObject
    {
    }
}
