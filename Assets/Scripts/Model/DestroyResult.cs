/*
 * Sums destroyed-cell counts together with their positions. The + operator merges partial results,
 * and AveragePosition divides the summed position by the total count.
 */
using UnityEngine;

namespace Assets.Scripts.Model {
    public struct DestroyResult {
        public readonly int Count;
        public readonly Vector3 Position;

        public DestroyResult(int count, Vector3 position) {
            this.Count = count;
            this.Position = position;
        }

        public Vector3 AveragePosition {
            get {
                // A zero count divides by 1 and returns Position unchanged; a count of 2 with a
                // sum of (2, 4, 0) gives (1, 2, 0).
                return this.Position/((this.Count == 0) ? 1f : this.Count);
            }
        }

        public static DestroyResult operator +(DestroyResult r1, DestroyResult r2) {
            return new DestroyResult(r1.Count + r2.Count, r1.Position + r2.Position);
        }
    }
}
