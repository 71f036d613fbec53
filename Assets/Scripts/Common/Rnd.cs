namespace Assets.Scripts.Common {
    /// <summary>
    /// Random numbers from UnityEngine.Random, so a set seed repeats a board.
    /// </summary>
    public static class Rnd {
        /// <summary>
        /// An index from 0 to count - 1.
        /// </summary>
        public static int Index(int count) {
            return UnityEngine.Random.Range(0, count);
        }

        /// <summary>
        /// A number from min to max - 1.
        /// </summary>
        public static int Range(int min, int max) {
            return UnityEngine.Random.Range(min, max);
        }
    }
}
