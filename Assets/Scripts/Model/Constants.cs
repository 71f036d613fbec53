/*
 * Holds game-wide tuning values: an 8 by 8 grid, float timings and speeds, a combo length, level
 * counts and pool sizes derived from the grid width. Lock is a shared object to synchronize on.
 * MapMana gives integer amounts for three mana types.
 */
using System.Collections.Generic;
using GameModel;

namespace Assets.Scripts.Model {
    public static class Constants {
        public const int GridWidth = 8;
        public const int GridHeight = 8;

        public const float HintDelayTime = 10f;

        public const float ItemFallVelocity = 5f*2f;
        public const float ItemSize = 0.6f;

        public const float ItemFirstRespawnDelayByRow = 0.35f;
        public const float ItemFirstRespawnDelay = 0.1f;
        public const float ItemMoveVelocity = 2.5f;
        public const float ItemMergeVelocity = 2.5f;

        public const int LineCombo = 4;

        public const float MergeDelay = 0.25f;
        public const float DestroyDelay = 0.2f;
        public const float MagicDestroyDelay = 0.25f;

        public const float SerializationTime = 15f;

        public const float PropRespawnTime = 0.5f;

        public const int Chapters = 9;
        public const int LevelsPerChapter = 40;
        /// <summary>
        /// 9 chapters of 40 levels make 360 levels.
        /// </summary>
        public const int Levels = Chapters * LevelsPerChapter;

        /// <summary>
        /// 24 × 8 gives 192 item slots; the static prop pool below also gets 192, and the dynamic
        /// prop pool gets 16 × 8 = 128.
        /// </summary>
        public const int ItemPoolSize = 24*GridWidth;

        public const int EffectPoolSize = 64;

        public const int StaticPropPoolSize = 24*GridWidth;
        public const int DynamicPropPoolSize = 16*GridWidth;

        public static readonly object Lock = new object();

        /// <summary>
        /// Only these three mana types have entries; looking up any other type with the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<ManaType, int> MapMana = new Dictionary<ManaType, int> {
            { ManaType.Blue, 180 },
            { ManaType.Gray, 100 },
            { ManaType.Red, 120 },
        };
    }
}
