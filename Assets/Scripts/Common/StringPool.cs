/*
 * Caches formatted number strings for each kind of display, so a repeated value reuses one string
 * instead of being formatted again. Each Get method looks up its own dictionary by the integer. On
 * a miss it formats the text, stores it and returns it, and the entry stays until it is cleared.
 * FormatScoreNumber uses the score pattern but neither caches nor trims. Reset clears the score,
 * time, simple and FPS caches and keeps the level and coin entries.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Common {
    public static class StringPool {
        private static readonly Dictionary<int, string> scoreNumberPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> timeNumberPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> simpleNumberPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> coinsNumberPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> coinsAmountPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> fpsNumberPool = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> levelNumberPool = new Dictionary<int, string>();

        public static string GetLevelNumber(int i) {
            string text;
            if (levelNumberPool.TryGetValue(i, out text)) {
                return text;
            }

            // The pattern pads to at least two digits, so 7 gives "07" and 123 gives "123".
            levelNumberPool.Add(i, text = string.Format("{0,2:d2}", i).Trim());

            return text;
        }

        public static string GetScoreNumber(int i) {
            string text;
            if (scoreNumberPool.TryGetValue(i, out text)) {
                return text;
            }

            // The pattern groups digits in threes with spaces, so 1234567 gives "1 234 567" and 0
            // gives "0". Trim strips any leading spaces left over for shorter numbers.
            scoreNumberPool.Add(i, text = string.Format("{0:### ### ##0}", i).Trim());

            return text;
        }

        public static string FormatScoreNumber(int i) {
            return string.Format("{0:### ### ##0}", i);
        }

        public static string GetTimeNumber(int seconds) {
            string text;
            if (timeNumberPool.TryGetValue(seconds, out text)) {
                return text;
            }

            // Integer division and the remainder split the value into minutes and seconds, each
            // padded to two digits, so 125 gives "02:05". Minutes above 99 keep all their digits.
            timeNumberPool.Add(seconds, text = string.Format("{0,2:d2}:{1,2:d2}", seconds / 60, seconds % 60));

            return text;
        }

        public static string GetSimpleNumber(int i) {
            string text;
            if (simpleNumberPool.TryGetValue(i, out text)) {
                return text;
            }

            simpleNumberPool.Add(i, text = string.Format("{0}", i));

            return text;
        }

        public static string GetCoinsNumber(int i) {
            string text;
            if (coinsNumberPool.TryGetValue(i, out text)) {
                return text;
            }

            // Adds a leading plus, so 15 gives "+15".
            coinsNumberPool.Add(i, text = string.Format("+{0}", i).Trim());

            return text;
        }

        public static string GetCoinsAmount(int i) {
            string text;
            if (coinsAmountPool.TryGetValue(i, out text)) {
                return text;
            }

            // Adds a trailing dollar sign, so 15 gives "15$".
            coinsAmountPool.Add(i, text = string.Format("{0}$", i).Trim());

            return text;
        }

        public static string GetFpsNumber(int i) {
            string text;
            if (fpsNumberPool.TryGetValue(i, out text)) {
                return text;
            }

            fpsNumberPool.Add(i, text = string.Format("FPS: {0}", i));

            return text;
        }

        public static void Reset() {
            scoreNumberPool.Clear();
            timeNumberPool.Clear();
            simpleNumberPool.Clear();
            fpsNumberPool.Clear();
        }
    }
}
