/*
 * Represents one named point in space, loaded from JSON as separate x, y and z values. Position is
 * cached as a vector built on demand from those values, and Rotate and Mirror keep the cache and
 * the fields in step. The container rotates each point once after loading and builds mirrored
 * copies for left-side paths.
 */
using System;
using UnityEngine;

namespace PelnoLor.Animation {
    [Serializable]
    public class AnimationPoint : ISerializationCallbackReceiver {
        [SerializeField] private float x;
        [SerializeField] private float y;
        [SerializeField] private float z;

        private Vector3 position;

        [SerializeField] private int id;
        [SerializeField] private string name;
        [SerializeField] private string roomId;

        public int Id { get => id; private set => id = value; }
        public string Name { get => name; private set => name = value; }
        public string RoomId { get => roomId; private set => roomId = value; }
        public Vector3 Position {
            get {
                // A zero cache is treated as not yet built, so a point at the origin rebuilds it
                // on each read, giving the same zero vector.
                if (position == default(Vector3)) {
                    position = new Vector3(x, y, z);
                }
                return position;
            }
        }

        public float X { get => x; private set => x = value; }
        public float Y { get => y; private set => y = value; }
        public float Z { get => z; private set => z = value; }

        /// <summary>
        /// Copy used by Mirror; id is not copied and stays 0.
        /// </summary>
        private AnimationPoint(AnimationPoint point) {
            name = point.name;
            roomId = point.roomId;
            position = point.position;
            x = point.x;
            y = point.y;
            z = point.z;
        }

        public AnimationPoint(string name, Vector3 position) {
            this.name = name;
            this.roomId = string.Empty;
            this.position = position;
            x = position.x;
            y = position.y;
            z = position.z;
        }

        /// <summary>
        /// TRS with zero translation and unit scale, used with MultiplyVector, applies only the
        /// rotation; the result is written back to x, y and z.
        /// </summary>
        public void Rotate(Vector3 eulerAngles) {
            Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(eulerAngles), Vector3.one);
            position = rot.MultiplyVector(Position);
            x = position.x;
            y = position.y;
            z = position.z;
        }

        /// <summary>
        /// Negates x in both the fields and the cache and renames _r_ to _l_, so a right-side point
        /// gets a distinct left-side name.
        /// </summary>
        public AnimationPoint Mirror() {
            AnimationPoint mirror = new AnimationPoint(this);
            mirror.x *= -1;
            mirror.position.x *= -1;
            mirror.name = mirror.name.Replace("_r_", "_l_");
            return mirror;
        }

        /// <summary>
        /// Points are equal when their names match.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is AnimationPoint && !(obj is null)) {
                return (obj as AnimationPoint).Name.Equals(Name);
            }
            return false;
        }

        public override int GetHashCode() {
            return Id.GetHashCode();
        }

        public override string ToString() {
            return $"Point [Name = {Name}, Position = {Position}]";
        }

        /// <summary>
        /// Lowercased so names match the lowercased identifiers on paths.
        /// </summary>
        public void OnAfterDeserialize() {
            Name = Name.ToLower();
        }

        public void OnBeforeSerialize() {
        }
    }
}
