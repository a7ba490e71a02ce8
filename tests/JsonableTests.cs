/*
 * Round-trips a JsonableList holding an int, a string and a Vector3 through JsonUtility and reads
 * each one back with GetItem<T>. The second test expects Add(null) to throw JsonException.
 */
using Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class JsonableTests
    {
        [Fact]
        public void AJsonableListRoundTripsThroughJsonUtility()
        {
            var list = new JsonableList();
            list.Add(42);
            list.Add("text");
            list.Add(new Vector3(1, 2, 3));

            // FromJson builds a new list, so the count and values come only from the serialized
            // text.
            var restored = JsonUtility.FromJson<JsonableList>(JsonUtility.ToJson(list));

            Assert.Equal(3, restored.Count);
            Assert.Equal(42, restored.GetItem<int>());
            Assert.Equal("text", restored.GetItem<string>());
            Assert.Equal(new Vector3(1, 2, 3), restored.GetItem<Vector3>());
        }

        [Fact]
        public void NullIsRejected()
        {
            Assert.Throws<JsonException>(() => new JsonableList().Add(null));
        }
    }
}
