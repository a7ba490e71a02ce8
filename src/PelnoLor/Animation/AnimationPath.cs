/*
 * Describes a movement through an ordered list of points, with one duration for each segment
 * between neighbouring points. Paths are read from JSON holding point identifiers; the container
 * then calls SetPoints to attach point objects and Mirror to build the left-side copy. Reversed
 * builds a copy with the order reversed and enter and leave swapped, cached after the first
 * request. A caller steps through segment indices with HasTransition, GetTransitionTime and
 * InterpolateTransition to compute positions.
 */
using System.Linq;
using UnityEngine;
using Animation = PelnoLor.Animation;

namespace PelnoLor.Animation {
    [System.Serializable]
    public class AnimationPath : ISerializationCallbackReceiver {
        [SerializeField] private string identifier;
        [SerializeField] private string roomId;
        [SerializeField] private string type;
        [SerializeField] private bool canBeMirrored;
        [SerializeField] private bool isEnterPath;
        [SerializeField] private string[] animationPoints;
        [SerializeField] private float[] transitionDuration;

        /// <summary>
        /// Cache for Reversed, excluded from serialization. The copy constructor carries neither it
        /// nor isReversed, so copies start unreversed with no cache.
        /// </summary>
        [System.NonSerialized] private AnimationPath reversed;
        bool isReversed;
        bool isMirrored;

        /// <summary>
        /// Copies identifier, type, room, flags and arrays; IsCustom is not copied and stays false.
        /// </summary>
        private AnimationPath(AnimationPath path) {
            Identifier = path.Identifier;
            type = path.type;
            roomId = path.roomId;
            canBeMirrored = path.canBeMirrored;
            isEnterPath = path.isEnterPath;
            isMirrored = path.isMirrored;

            Points = path.Points.Copy();
            animationPoints = path.animationPoints.Copy();
            transitionDuration = path.transitionDuration.Copy();
        }

        /// <summary>
        /// Builds a center path (not mirrorable) that is not an enter path. The identifier slots
        /// are filled from each point's RoomId, which is empty for points built with the
        /// name-and-position constructor.
        /// </summary>
        public AnimationPath(Animation.AnimationPoint[] points, float[] transitions) {
            identifier = "customPath";
            roomId = string.Empty;
            type = string.Empty;
            IsCustom = true;

            canBeMirrored = false;
            isReversed = false;
            isEnterPath = false;

            Points = points;
            transitionDuration = transitions;
            animationPoints = points.Select(p => p.RoomId).ToArray();
        }

        public string Identifier { get => identifier; private set => identifier = value; }
        public string Type { get => type; private set => type = value; }
        public string RoomId { get => roomId; private set => roomId = value; }
        public string[] AnimationPointIdentifiers => animationPoints;
        public AnimationPoint[] Points { get; private set; }
        /// <summary>
        /// One duration per segment, so 4 point identifiers need 3 durations, and no identifier may
        /// be null.
        /// </summary>
        public bool IsValid => transitionDuration.Length == animationPoints.Length - 1 && !animationPoints.Contains(null);

        public bool CanBeMirrored => canBeMirrored;
        /// <summary>
        /// The room id text null marks a corridor path.
        /// </summary>
        public bool IsCorridorPath => roomId.Equals("null");
        public bool IsLobbyPath => roomId.Equals("lobby");
        /// <summary>
        /// Right is the original of a mirrorable path and left its mirrored copy; paths that cannot
        /// be mirrored are center.
        /// </summary>
        public bool IsLeft => CanBeMirrored && isMirrored;
        public bool IsCenter => !canBeMirrored;
        public bool IsRight => CanBeMirrored && !isMirrored;
        public bool IsLeavePath => !isEnterPath;
        public bool IsEnterPath => isEnterPath;
        /// <summary>
        /// Substring match on the lowercased identifier, so an id such as idle_2 counts too.
        /// </summary>
        public bool IsIdle => Identifier.Contains("idle");
        public bool IsCustom { get; private set; }
        public bool IsWaitingQueue => RoomId.ToLower().Equals("waitingqueue");

        public AnimationPath Reversed {
            get {
                if (reversed == null) {
                    reversed = Reverse();
                }
                return reversed;
            }
        }

        /// <summary>
        /// The copy has isMirrored set, so it reports left, and each point is replaced by its
        /// mirrored copy with x negated.
        /// </summary>
        public AnimationPath Mirror() {
            AnimationPath path = new AnimationPath(this);
            path.isMirrored = true;

            for (var i = 0; i < path.Points.Length; i++) {
                path.Points[i] = path.Points[i].Mirror();
            }

            return path;
        }

        /// <summary>
        /// Identifiers, points and durations are all reversed, so duration i still belongs to the
        /// segment from point i to i+1: points A,B,C with durations 1,2 become C,B,A with 2,1.
        /// </summary>
        private AnimationPath Reverse() {
            AnimationPath path = new AnimationPath(this);
            path.isReversed = true;
            path.isEnterPath = !isEnterPath;
            path.animationPoints = path.animationPoints.Reverse().ToArray();
            path.Points = path.Points.Reverse().ToArray();
            path.transitionDuration = path.transitionDuration.Reverse().ToArray();
            return path;
        }

        /// <summary>
        /// Patient paths that can be mirrored and are neither corridor nor lobby paths store their
        /// points in reverse order, while AnimationPointIdentifiers keeps the data order.
        /// </summary>
        public void SetPoints(params AnimationPoint[] points) {
            if (Type == "patient") {
                if (IsLeft || IsRight) {
                    if (!IsCorridorPath && !IsLobbyPath) {
                        Points = points.Reverse().ToArray();
                        return;
                    }
                }
            }

            Points = points;
        }

        /// <summary>
        /// Segment indices run from 0 to Points.Length - 2, so with 3 points only 0 and 1 are
        /// valid. The check uses Points, not the durations array.
        /// </summary>
        public bool HasTransition(int transitionIndex) {
            return 0 <= transitionIndex && transitionIndex < Points.Length - 1;
        }

        public float GetTransitionTime(int transitionIndex) {
            if (!HasTransition(transitionIndex))
                throw new AnimationException($"Invalid transitionIndex = {transitionIndex} for AnimationPath = {identifier}");

            return transitionDuration[transitionIndex];
        }

        public Vector3 InterpolateTransition(int transitionIndex, float normalizedTime) {
            if (!HasTransition(transitionIndex))
                throw new AnimationException($"Invalid transitionIndex = {transitionIndex} for AnimationPath = {RoomId}");
            if (Points[transitionIndex] == null)
                throw new AnimationException($"Path '{RoomId}' has no start point for transition {transitionIndex}");
            if (Points[transitionIndex + 1] == null)
                throw new AnimationException($"Path '{RoomId}' has no end point for transition {transitionIndex}");
            // LerpUnclamped gives the start at 0, the end at 1 and the midpoint at 0.5, and
            // extrapolates beyond the segment for times outside 0..1.
            return Vector3.LerpUnclamped(Points[transitionIndex].Position, Points[transitionIndex + 1].Position, normalizedTime);
        }

        public override string ToString() {
            // Any path that is neither center nor mirrored is reported as right.
            string side = IsCenter ? "center" : IsLeft ? "left" : "right";
            return string.Format(GetType().Name + "[Room = {0}, Type = {3}, Side = {1}, Identifier = {2}]", RoomId, side, identifier, Type);
        }

        /// <summary>
        /// Lowercases the identifier and point identifiers after JSON load, so they match the
        /// lowercased point names and the lowercased ids used by the container's lookups; roomId
        /// and type keep their case.
        /// </summary>
        public void OnAfterDeserialize() {
            identifier = identifier.ToLower();

            for (int i = 0; i < animationPoints.Length; i++) {
                animationPoints[i] = animationPoints[i].ToLower();
            }
        }

        public void OnBeforeSerialize() {
        }
    }
}
