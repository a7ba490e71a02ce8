/*
 * A JSON array, the result of IJsonResult.ToArray (src/JsonWorkaround/IJsonResult.cs).
 */
namespace PelnoLor.JSON.Builder
{
    public class JsonArray
    {
    }
}
