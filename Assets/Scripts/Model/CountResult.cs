/*
 * Describes a matched run: how many cells it has, whether any of them is special, the lowest and
 * highest cell index, and an optional swap index. The second constructor merges two runs.
 * ComboLevel ranks the result, and GenerateSwapIndex picks an index from it.
 */
using UnityEngine;
using Assets.Scripts.Common;

namespace Assets.Scripts.Model {
    public struct CountResult {
        public int Count;
        public bool HasSpecial;
        public int MinIndex;
        public int MaxIndex;
        public int SwapIndex;

        /// <summary>
        /// Sets every index to -1, meaning unset. Two results whose Min and Max are both unset
        /// cannot be merged, because the merge throws.
        /// </summary>
        public CountResult(int count) {
            this.Count = count;
            this.HasSpecial = false;
            this.SwapIndex = -1;
            this.MinIndex = -1;
            this.MaxIndex = -1;
        }

        public CountResult(CountResult r1, CountResult r2) {
            this.Count = r1.Count + r2.Count;

            // Takes the smaller index when both are set, otherwise whichever one is set: 3 and 5
            // give 3, and 3 and -1 give 3. Both unset throws.
            if (r1.MinIndex != -1 && r2.MinIndex != -1) {
                this.MinIndex = Mathf.Min(r1.MinIndex, r2.MinIndex);
            }
            else if (r1.MinIndex != -1) {
                this.MinIndex = r1.MinIndex;
            }
            else if (r2.MinIndex != -1) {
                this.MinIndex = r2.MinIndex;
            }
            else {
                throw new System.Exception("r1.MinIndex == -1 && r2.MinIndex == -1");
            }

            if (r1.MaxIndex != -1 && r2.MaxIndex != -1) {
                this.MaxIndex = Mathf.Max(r1.MaxIndex, r2.MaxIndex);
            }
            else if (r1.MaxIndex != -1) {
                this.MaxIndex = r1.MaxIndex;
            }
            else if (r2.MaxIndex != -1) {
                this.MaxIndex = r2.MaxIndex;
            }
            else {
                throw new System.Exception("r1.MaxIndex == -1 && r2.MaxIndex == -1");
            }

            this.HasSpecial = r1.HasSpecial | r2.HasSpecial;
            // r1's swap index wins whenever it is set.
            SwapIndex = (r1.SwapIndex != -1) ? r1.SwapIndex : r2.SwapIndex;
        }

        public int ComboLevel {
            get {
                // A run that holds a special cell always ranks as 1; otherwise the count is the
                // rank, so five plain cells give 5.
                return HasSpecial ? 1 : Count;
            }
        }

        public int GenerateSwapIndex() {
            // A preset SwapIndex is returned as it is. Otherwise Rnd.Range is called with MinIndex
            // and MaxIndex + 1, so with 2 and 4 the call receives 2 and 5.
            return (SwapIndex != -1) ? SwapIndex : Rnd.Range(MinIndex, MaxIndex + 1);
        }
    }
}
