/*
 * Unit tests for the player data and saved game model. They drive PlayerData through NewGame,
 * SetupCells and UpdateStats and check what it records, and send a Database through protobuf-net
 * and back with RoundTrip to check which values survive. FakeGrid supplies grids of any size whose
 * cells carry a GroupId that encodes their position.
 */
using System;
using System.IO;
using GameModel;
using ProtoBuf;
using Xunit;

namespace Tests
{
    public class GameModelTests
    {
        /// <summary>
        /// Each cell's GroupId is y * 100 + x, so cell (3, 2) gives 203 and a test can read back
        /// where a cell was stored.
        /// </summary>
        private class FakeGrid : IGridModel
        {
            public int Width { get; set; }
            public int Height { get; set; }

            public SerializedCell GetCell(int x, int y)
            {
                return new SerializedCell { GroupId = y * 100 + x, EffectType = EffectType.None, PropType = PropType.None };
            }
        }

        [Fact]
        public void DatabaseSurvivesProtobufRoundTrip()
        {
            var database = new Database("player.data", "Player");
            // As the next test shows, this call is what gives a Database a Player when it has
            // none.
            database.UpdateAfterDeserialization();
            var player = database.Player;
            player.Coins = 42;
            player.HintsOn = false;
            player.CurrentGame = player.NewGame("L7", 20, 0f);
            player.CurrentGame.Mana[ManaType.Red] = 5;
            player.CurrentGame.EffectCount[EffectType.HyperColor] = 2;
            // On a 2 by 2 grid, Cells[3] is row 1, column 1, so GroupId 101 is what the check
            // after the round trip expects.
            player.CurrentGame.SetupCells(new FakeGrid { Width = 2, Height = 2 });
            player.SavedGames["L7"] = player.CurrentGame;
            player.Boosters[BoosterType.Moves] = 3;
            player.CompletedTutorials[TutorialType.PowerNineCells] = true;
            player.LevelStars["L7"] = 2;

            var copy = RoundTrip(database);

            Assert.Equal("player.data", copy.FileName);
            Assert.True(copy.InterstitialEnabled);
            Assert.Equal(42, copy.Player.Coins);
            Assert.False(copy.Player.HintsOn);
            Assert.Equal(5, copy.Player.CurrentGame.Mana[ManaType.Red]);
            Assert.Equal(2, copy.Player.CurrentGame.EffectCount[EffectType.HyperColor]);
            Assert.Equal(101, copy.Player.SavedGames["L7"].Cells[3].GroupId);
            Assert.Equal(3, copy.Player.Boosters[BoosterType.Moves]);
            Assert.False(copy.Player.ActivatedBoosters[BoosterType.Moves]);
            Assert.True(copy.Player.CompletedTutorials[TutorialType.PowerNineCells]);
            Assert.Equal(2, copy.Player.LevelStars["L7"]);
        }

        [Fact]
        public void DatabaseWithoutPlayerGetsFreshPlayerAfterLoad()
        {
            var copy = RoundTrip(new Database("player.data", "Player"));
            Assert.Null(copy.Player);
            copy.UpdateAfterDeserialization();
            Assert.True(copy.Player.SoundOn);
            // A fresh player holds one Boosters entry for each booster in BoosterTools.All.
            Assert.Equal(BoosterTools.All.Length, copy.Player.Boosters.Count);
        }

        [Fact]
        public void UpdateStatsCountsWinsAndLossesApart()
        {
            var player = new PlayerData(true);
            player.CurrentGame = player.NewGame("L1", 10, 0f);

            // Worked totals: the first two calls are wins and the last two losses; money sums all
            // four (5 + 2 + 1 + 0 = 8); time and stars come to 1.5 + 1 = 2.5 and 3 + 2 = 5; the
            // fifth argument splits the losses into one time loss and one moves loss; the last
            // argument sums over losses (4 + 6 = 10).
            player.UpdateStats(true, 5, 1.5f, 3, false, 0);
            player.UpdateStats(true, 2, 1f, 2, false, 0);
            player.UpdateStats(false, 1, 0f, 0, true, 4);
            player.UpdateStats(false, 0, 0f, 0, false, 6);

            Assert.Equal(2, player.WinCounter["L1"]);
            Assert.Equal(2, player.LoseCounter["L1"]);
            Assert.Equal(8, player.MoneyCollected["L1"]);
            Assert.Equal(2.5, player.TimeRemaining["L1"], 3);
            Assert.Equal(5, player.StarsCollected["L1"]);
            Assert.Equal(1, player.LoseTimeCounter["L1"]);
            Assert.Equal(1, player.LoseMovesCounter["L1"]);
            Assert.Equal(10, player.LoseBlocksCounter["L1"]);
        }

        [Fact]
        public void UpdateStatsWithoutCurrentGameRecordsNothing()
        {
            var player = new PlayerData(true);
            // A fresh PlayerData has no CurrentGame, and UpdateStats then leaves the counters
            // empty.
            player.UpdateStats(true, 5, 0f, 3, false, 0);
            Assert.Empty(player.WinCounter);
            Assert.Empty(player.MoneyCollected);
        }

        [Fact]
        public void NewGameRaisesIdAndSeedsMana()
        {
            var player = new PlayerData(true);
            // NewGame numbers games from 1 and returns the game without making it current.
            var first = player.NewGame("L1", 10, 0f);
            var second = player.NewGame("L2", 12, 0f);

            Assert.Equal(1, first.GameId);
            Assert.Equal(2, second.GameId);
            Assert.Equal(12, second.SwapLimit);
            Assert.Null(player.CurrentGame);
            Assert.Equal(3, first.Mana.Count);
            Assert.Equal(0, first.Mana[ManaType.Gray] + first.Mana[ManaType.Red] + first.Mana[ManaType.Blue]);
        }

        [Fact]
        public void SetupCellsStoresRowByRowAndReusesArray()
        {
            var game = new PlayerData(true).NewGame("L1", 10, 0f);
            game.SetupCells(new FakeGrid { Width = 8, Height = 8 });
            var cells = game.Cells;

            // An 8 by 8 grid is stored row by row at y * Width + x, so index 19 holds (3, 2) and
            // GroupId 203.
            Assert.Equal(64, cells.Length);
            Assert.Equal(203, cells[2 * 8 + 3].GroupId);

            // 4 by 16 is again 64 cells, so the same array is refilled; index 62 holds (2, 15),
            // GroupId 1502.
            game.SetupCells(new FakeGrid { Width = 4, Height = 16 });
            Assert.Same(cells, game.Cells);
            Assert.Equal(1502, game.Cells[15 * 4 + 2].GroupId);

            game.SetupCells(new FakeGrid { Width = 2, Height = 2 });
            Assert.NotSame(cells, game.Cells);
            Assert.Equal(4, game.Cells.Length);
        }

        /// <summary>
        /// Serializes with protobuf-net into memory and reads a new object back; the stream is
        /// rewound to 0 first, or Deserialize would read from the end instead of the data.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, value);
                stream.Position = 0;
                return Serializer.Deserialize<T>(stream);
            }
        }
    }
}
