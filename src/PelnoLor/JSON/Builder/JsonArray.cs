/*
 * A JSON array, the result of IJsonResult.ToArray.
 */
namespace PelnoLor.JSON.Builder
{
    public class JsonArray
    {
    }
}
