/*
 * A JSON object, the result of IJsonResult.ToObject.
 */
namespace PelnoLor.JSON.Builder
{
    public class JsonObject
    {
    }
}
