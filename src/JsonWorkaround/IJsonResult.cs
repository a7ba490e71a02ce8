/*
 * Contract for results that can be read as a JSON object or array.
 */
using PelnoLor.JSON.Builder;

namespace JsonWorkaround
{
    public interface IJsonResult
    {
        JsonObject ToObject();

        JsonArray ToArray();
    }
}
