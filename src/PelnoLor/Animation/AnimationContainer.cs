/*
 * Holds the animation points and paths parsed from raw JSON data and prepares them for lookup,
 * with one lazily created instance shared through Instance. Initialization parses the data once
 * and resolves each path's point identifiers to point objects. It then adds a mirrored copy of
 * each mirrorable path, merges points that share a name into one instance, sorts paths and points,
 * and rotates every point. Lookups filter paths by side: center means not mirrorable, right is the
 * original of a mirrorable path and left is its mirrored copy.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

namespace PelnoLor.Animation {

    [Serializable]
    public class AnimationContainer : Container.RawDataContainer {

        private static AnimationContainer unique;
        /// <summary>
        /// Euler angles in degrees applied to every kept point at the end of initialization.
        /// </summary>
        private static readonly Vector3 defaultRotation = new Vector3(90f, 180, 0f);

        public static AnimationContainer Instance {
            get {
                if (unique == null) {
                    unique = new AnimationContainer();
                }
                return unique;
            }
        }

        /// <summary>
        /// Set after the first successful parse, so a repeat initialization reuses the arrays
        /// already held instead of parsing RawData again.
        /// </summary>
        private bool loadedFromJson = false;
        [SerializeField] private AnimationPoint[] animationPoints;
        [SerializeField] private AnimationPath[] animationPaths;

        private AnimationContainer() {
        }

        public AnimationPoint[] Points {
            get { return animationPoints; }
        }

        public AnimationPath[] Paths {
            get { return animationPaths; }
        }

        protected override void TryToInitialize() {
            if (!loadedFromJson) {
                // Overwrites the serialized fields on this instance from the JSON text; arrays
                // missing from the data stay null and are rejected below.
                JsonUtility.FromJsonOverwrite(RawData, this);
                if (animationPaths == null) {
                    throw new AnimationException("AnimationContainer.animationPaths == null");
                }
                if (animationPoints == null) {
                    throw new AnimationException("AnimationContainer.animationPoints == null");
                }
                loadedFromJson = true;
            }

            List<AnimationPath> processedPaths = new List<AnimationPath>();
            Dictionary<string, AnimationPoint> processedPoints = new Dictionary<string, AnimationPoint>();

            foreach (var animationPath in animationPaths) {
                // Mirrored copies are made after the points are set, so they carry mirrored copies
                // of these resolved points.
                animationPath.SetPoints(FindOrdered(animationPath.AnimationPointIdentifiers));
                processedPaths.Add(animationPath);

                if (animationPath.CanBeMirrored) {
                    processedPaths.Add(animationPath.Mirror());
                }
            }

            // Points are merged by name: the first instance seen for a name is kept, and later
            // path entries with that name are replaced by it. This way each name is rotated only
            // once, and points used by no path are dropped. Mirroring renames _r_ to _l_, so such
            // mirrored points stay separate from their originals.
            foreach (var path in processedPaths) {
                for (var i = 0; i < path.Points.Length; i++) {
                    if (processedPoints.TryGetValue(path.Points[i].Name, out var point)) {
                        path.Points[i] = point;
                    } else {
                        processedPoints.Add(path.Points[i].Name, path.Points[i]);
                    }
                }
            }

            animationPaths = processedPaths.OrderBy(p => p.RoomId).ToArray();
            animationPoints = processedPoints.Values.OrderBy(p => p.Name).ToArray();

            foreach (var animationPoint in animationPoints) {
                animationPoint.Rotate(defaultRotation);
            }
        }

        /// <summary>
        /// Returns the point named by each identifier, in the given order; an identifier with no
        /// matching point gives null in that slot. Each lookup scans all points.
        /// </summary>
        private AnimationPoint[] FindOrdered(params string[] pointIds) {
            List<AnimationPoint> result = new List<AnimationPoint>();
            for (var i = 0; i < pointIds.Length; i++) {
                result.Add(animationPoints.Where(point => point.Name == pointIds[i]).FirstOrDefault());
            }
            return result.ToArray();
        }

        /// <summary>
        /// Both arguments are lowercased, and path identifiers were lowercased at deserialization,
        /// so the id match ignores case. Returns the first matching path or null, and throws for a
        /// side other than left, center or right.
        /// </summary>
        public AnimationPath Get(string id, string side) {
            side = side.ToLower();
            id = id.ToLower();

            if (side.Equals("left")) {
                return animationPaths.Where(path => path.IsLeft).Where(path => id.Equals(path.Identifier)).FirstOrDefault();
            } else if (side.Equals("center")) {
                return animationPaths.Where(path => path.IsCenter).Where(path => id.Equals(path.Identifier)).FirstOrDefault();
            } else if (side.Equals("right")) {
                return animationPaths.Where(path => path.IsRight).Where(path => id.Equals(path.Identifier)).FirstOrDefault();
            }

            throw new ArgumentException("Unable to find resultSet for id = " + id + " and side = " + side);
        }

        /// <summary>
        /// Returns only the enter paths of that room on that side, possibly an empty array. RoomId
        /// is compared as stored, so a room id in the data matches only if it is already lowercase.
        /// </summary>
        public AnimationPath[] GetAllPathsForRoom(string roomName, string side) {
            if (string.IsNullOrEmpty(side)) {
                throw new ArgumentException("Invalid argument! side = " + side);
            }

            side = side.ToLower();
            roomName = roomName.ToLower();

            if (side.Equals("left")) {
                return animationPaths.Where(path => path.IsEnterPath && path.IsLeft).Where(path => roomName.Equals(path.RoomId)).ToArray();
            } else if (side.Equals("center")) {
                return animationPaths.Where(path => path.IsEnterPath && path.IsCenter).Where(path => roomName.Equals(path.RoomId)).ToArray();
            } else if (side.Equals("right")) {
                return animationPaths.Where(path => path.IsEnterPath && path.IsRight).Where(path => roomName.Equals(path.RoomId)).ToArray();
            }

            throw new ArgumentException("Unable to find resultSet for roomName = " + roomName + " and side = " + side);
        }

        /// <summary>
        /// Idle paths are those whose identifier contains idle, on any side.
        /// </summary>
        public AnimationPath[] GetIdlePaths() {
            return animationPaths.Where(p => p.IsIdle).ToArray();
        }
    }
}
