/*
 * Keeps one player's persistent progress: the current and saved games, level unlocks and stars,
 * coins, booster stock, settings, tutorial completion and per-level win and loss statistics, all
 * keyed for protobuf-net by member tags. A fresh profile comes from PlayerData(true), which also
 * seeds the booster maps. NewGame hands out GameData with increasing ids, UpdateCurrentGame
 * snapshots the grid into CurrentGame, and UpdateStats folds a finished game's result into
 * per-level dictionaries keyed by CurrentGame.LevelId. Both methods that read CurrentGame do
 * nothing when it is null.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace GameModel
{
    [ProtoContract]
    public class PlayerData
    {
        /// <summary>
        /// Written into ModelVersionCode for new profiles and into every GameData created by
        /// NewGame.
        /// </summary>
        public const int GameVersionCode = 1;
        public const int SerialVersionCode = 1;

        [ProtoMember(100)]
        public int ModelVersionCode;

        [ProtoMember(200)]
        public int GameIdCycle;

        [ProtoMember(300)]
        public GameData CurrentGame;

        [ProtoMember(305)]
        public Dictionary<string, GameData> SavedGames;

        [ProtoMember(310)]
        public int LevelUnlocked;

        [ProtoMember(320)]
        public int LevelConsumed;

        [ProtoMember(330)]
        public Dictionary<string, int> LevelStars;

        [ProtoMember(400)]
        public int Coins;

        [ProtoMember(410)]
        public int CoinScore;

        [ProtoMember(420)]
        public readonly Dictionary<string, DateTime> CoinCollectionTime;

        [ProtoMember(500)]
        public readonly Dictionary<BoosterType, int> Boosters;

        [ProtoMember(510)]
        public readonly Dictionary<BoosterType, bool> ActivatedBoosters;

        [ProtoMember(600)]
        public bool HintsOn;

        [ProtoMember(700)]
        public bool MusicOn;

        [ProtoMember(710)]
        public bool SoundOn;

        [ProtoMember(800)]
        public bool DisabledVote;

        [ProtoMember(810)]
        public bool CastedVote;

        [ProtoMember(820)]
        public int LevelVote;

        [ProtoMember(1000)]
        public double PlayTimeSeconds;

        [ProtoMember(1100)]
        public readonly Dictionary<TutorialType, bool> CompletedTutorials;

        [ProtoMember(3000)]
        public readonly Dictionary<string, int> WinCounter;

        [ProtoMember(3010)]
        public readonly Dictionary<string, int> LoseCounter;

        [ProtoMember(3011)]
        public readonly Dictionary<string, int> LoseTimeCounter;

        [ProtoMember(3012)]
        public readonly Dictionary<string, int> LoseBlocksCounter;

        [ProtoMember(3013)]
        public readonly Dictionary<string, int> LoseMovesCounter;

        [ProtoMember(3020)]
        public readonly Dictionary<string, int> MoneyCollected;

        [ProtoMember(3030)]
        public readonly Dictionary<string, double> TimeRemaining;

        [ProtoMember(3040)]
        public readonly Dictionary<string, int> StarsCollected;

        [ProtoMember(3050)]
        public readonly Dictionary<string, int> MovesUsed;

        [ProtoMember(3060)]
        public readonly Dictionary<string, int> MaxMovesUsed;

        [ProtoMember(3070)]
        public readonly Dictionary<string, int> MinMovesUsed;

        /// <summary>
        /// Creates every collection empty but leaves the settings false and the booster maps
        /// unseeded, so the only booster entries are those later read from the stream.
        /// </summary>
        public PlayerData()
        {
            SavedGames = new Dictionary<string, GameData>();
            LevelStars = new Dictionary<string, int>();
            Boosters = new Dictionary<BoosterType, int>();
            ActivatedBoosters = new Dictionary<BoosterType, bool>();
            CoinCollectionTime = new Dictionary<string, DateTime>();
            CompletedTutorials = new Dictionary<TutorialType, bool>();
            WinCounter = new Dictionary<string, int>();
            LoseCounter = new Dictionary<string, int>();
            LoseTimeCounter = new Dictionary<string, int>();
            LoseBlocksCounter = new Dictionary<string, int>();
            LoseMovesCounter = new Dictionary<string, int>();
            MoneyCollected = new Dictionary<string, int>();
            TimeRemaining = new Dictionary<string, double>();
            StarsCollected = new Dictionary<string, int>();
            MovesUsed = new Dictionary<string, int>();
            MaxMovesUsed = new Dictionary<string, int>();
            MinMovesUsed = new Dictionary<string, int>();
        }

        /// <summary>
        /// With false it returns before assigning anything. With true it builds a new profile: the
        /// version is stamped, hints, music and sound are on, there is no current game, the
        /// collections are empty, and every booster gets a zero count and an inactive flag.
        /// </summary>
        public PlayerData(bool initializeNew)
        {
            if (!initializeNew)
                return;
            ModelVersionCode = GameVersionCode;
            HintsOn = true;
            MusicOn = true;
            SoundOn = true;
            CurrentGame = null;
            SavedGames = new Dictionary<string, GameData>();
            LevelStars = new Dictionary<string, int>();
            Boosters = new Dictionary<BoosterType, int>();
            ActivatedBoosters = new Dictionary<BoosterType, bool>();
            CoinCollectionTime = new Dictionary<string, DateTime>();
            CompletedTutorials = new Dictionary<TutorialType, bool>();
            WinCounter = new Dictionary<string, int>();
            LoseCounter = new Dictionary<string, int>();
            LoseTimeCounter = new Dictionary<string, int>();
            LoseBlocksCounter = new Dictionary<string, int>();
            LoseMovesCounter = new Dictionary<string, int>();
            MoneyCollected = new Dictionary<string, int>();
            TimeRemaining = new Dictionary<string, double>();
            StarsCollected = new Dictionary<string, int>();
            MovesUsed = new Dictionary<string, int>();
            MaxMovesUsed = new Dictionary<string, int>();
            MinMovesUsed = new Dictionary<string, int>();
            FillBoosters();
        }

        /// <summary>
        /// Adds only the keys that are missing, so existing counts and flags survive. Because
        /// BoosterTools.All holds seven boosters, a new profile ends up with seven entries in each
        /// map, all 0 and false.
        /// </summary>
        private void FillBoosters()
        {
            foreach (var booster in BoosterTools.All)
            {
                if (!Boosters.ContainsKey(booster))
                    Boosters.Add(booster, 0);
                if (!ActivatedBoosters.ContainsKey(booster))
                    ActivatedBoosters.Add(booster, false);
            }
        }

        /// <summary>
        /// Pre-increments GameIdCycle, so a new profile's first game gets id 1 and the next gets 2.
        /// The result is not stored in CurrentGame or SavedGames; callers must assign it for
        /// UpdateCurrentGame and UpdateStats to see it.
        /// </summary>
        public GameData NewGame(string levelId, int swapLimit, float timeLimit)
        {
            return new GameData(GameVersionCode, ++GameIdCycle, levelId, swapLimit, timeLimit);
        }

        /// <summary>
        /// Refreshes CurrentGame's cell snapshot from the live grid.
        /// </summary>
        public void UpdateCurrentGame(IGridModel gridModel)
        {
            if (CurrentGame == null)
                return;
            CurrentGame.SetupCells(gridModel);
        }

        /// <summary>
        /// Records one finished game for CurrentGame.LevelId, which must be non-null because it is
        /// used as a dictionary key. Each counter starts at the first value on a missing key and
        /// accumulates after that. Example: a win with 10 coins, 12.5 remaining and 3 stars on a
        /// new level sets WinCounter 1, MoneyCollected 10, TimeRemaining 12.5 and StarsCollected 3.
        /// On a loss, timeRemaining and stars are ignored.
        /// </summary>
        public void UpdateStats(bool win, int coins, float timeRemaining, int stars, bool loseTime, int loseBlocks)
        {
            if (CurrentGame == null)
                return;
            var counter = win ? WinCounter : LoseCounter;
            var key = CurrentGame.LevelId;
            int oldValue;
            if (!counter.TryGetValue(key, out oldValue))
                counter.Add(key, 1);
            else
                counter[key] = oldValue + 1;
            // Coins are added for both outcomes, so MoneyCollected covers wins and losses
            // together.
            if (!MoneyCollected.TryGetValue(key, out oldValue))
                MoneyCollected.Add(key, coins);
            else
                MoneyCollected[key] = oldValue + coins;
            // A loss adds one more count under either time or moves, and adds loseBlocks. For
            // example, one loss by time with 3 and one by moves with 2 give LoseCounter 2,
            // LoseTimeCounter 1, LoseMovesCounter 1 and LoseBlocksCounter 5.
            if (!win)
            {
                counter = loseTime ? LoseTimeCounter : LoseMovesCounter;
                if (!counter.TryGetValue(key, out oldValue))
                    counter.Add(key, 1);
                else
                    counter[key] = oldValue + 1;
                if (!LoseBlocksCounter.TryGetValue(key, out oldValue))
                    LoseBlocksCounter.Add(key, loseBlocks);
                else
                    LoseBlocksCounter[key] = oldValue + loseBlocks;
            }
            else
            {
                // TimeRemaining holds doubles, so a separate double out variable is needed and the
                // float argument widens when it is added.
                double doubleOldValue;
                if (!TimeRemaining.TryGetValue(key, out doubleOldValue))
                    TimeRemaining.Add(key, timeRemaining);
                else
                    TimeRemaining[key] = doubleOldValue + timeRemaining;
                if (!StarsCollected.TryGetValue(key, out oldValue))
                    StarsCollected.Add(key, stars);
                else
                    StarsCollected[key] = oldValue + stars;
            }
        }
    }
}
