using UnityEngine;

namespace Assets.Scripts.Common {
    /// <summary>
    /// Opens the game's page in the store, where the player can rate it.
    /// </summary>
    public static class RateHelper {
        private const string StoreUrl = "market://details?id=com.example.gems";

        public static void Rate() {
            Application.OpenURL(StoreUrl);
        }
    }
}
