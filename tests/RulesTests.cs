/*
 * Checks the match rules directly on a GameContext. The constructor runs Play.Start for each test,
 * and Play.Board builds a context for the level at index 10 holding a given board and settles it.
 * Play.Swap starts a swap, and Play.Settle runs frames until the grid is ready or a given
 * condition holds. Boards are Play's no-move board with a few cells changed, so any line comes
 * only from the planned swap. Cell arrays are indexed y * 8 + x.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using Assets.Scripts.Runtime;
using GameModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of play, through the game's own context on the start's scene.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// (0,3) is already group 1; with (1,3) and (2,4) set to 1, swapping (2,3) with (2,4) lines
        /// up row 3 from x 0 to 2.
        /// </summary>
        private static readonly string[] LineOfThree = Play.With("1,3=1", "2,4=1");
        /// <summary>
        /// (0,0) is already 1. Swapping (2,0) with (2,1) fills row 0 from x 0 to 3; swapping (2,0)
        /// with (3,0) makes row 0 x 0 to 2 cross column 2 y 0 to 2, where (2,2) is already 1.
        /// </summary>
        private static readonly string[] LineOfFourOrCross = Play.With("1,0=1", "3,0=1", "2,1=1");

        /// <summary>
        /// xUnit builds a new instance per test, so each test starts on a fresh scene and save
        /// folder.
        /// </summary>
        public RulesTests()
        {
            Play.Start();
        }

        [Fact]
        public void SwapThatMakesALineIsKeptAndCostsOneSwap()
        {
            var context = Play.Board(LineOfThree);
            var limit = context.Player.CurrentGame.SwapLimit;
            var moved = context.Grid[2, 4];

            Play.Swap(context, 2, 3, 2, 4);
            // Waits until (2,3) no longer holds the gem that moved there, so the cleared line has
            // been replaced and the grid is ready.
            Play.Settle(context, () => context.Grid[2, 3] != moved && context.Grid.IsReady);

            Assert.Equal(limit - 1, context.Player.CurrentGame.SwapLimit);
        }

        [Fact]
        public void SwapThatMakesNoLineGoesBackForFree()
        {
            var context = Play.Board(LineOfThree);
            var limit = context.Player.CurrentGame.SwapLimit;
            var a = context.Grid[5, 5];
            var b = context.Grid[6, 5];

            // (5,5) holds 4 and (6,5) holds 5; trading them makes no line, so both go back and the
            // limit stays.
            Play.Swap(context, 5, 5, 6, 5);
            Play.Settle(context);

            Assert.Same(a, context.Grid[5, 5]);
            Assert.Same(b, context.Grid[6, 5]);
            Assert.Equal(limit, context.Player.CurrentGame.SwapLimit);
        }

        [Fact]
        public void LineOfThreeClearsAndScores()
        {
            var context = Play.Board(LineOfThree);
            // Kept before the swap, since clearing takes these items out of the grid.
            var line = new[] { context.Grid[0, 3], context.Grid[1, 3], context.Grid[2, 4] };

            Play.Swap(context, 2, 3, 2, 4);
            Play.Settle(context);

            Assert.DoesNotContain(context.Grid.Items, item => line.Contains(item));
            Assert.True(context.Player.CurrentGame.Score >= 3);
            Assert.True(context.Player.CurrentGame.CollectedItems[1] >= 3);
        }

        [Fact]
        public void GemsFallAndTheBoardRefillsWithNoLineLeft()
        {
            var context = Play.Board(LineOfThree);
            // (0,2) sits right above the cleared (0,3) and must fall one row into it.
            var above = context.Grid[0, 2];

            Play.Swap(context, 2, 3, 2, 4);
            Play.Settle(context);

            Assert.Same(above, context.Grid[0, 3]);
            Assert.Equal(3, above.Y);
            var groups = context.Grid.Groups();
            for (var i = 0; i < 64; i++)
            {
                Assert.NotNull(context.Grid.Items[i]);
                // After settling, every cell holds an item and none is part of a line.
                Assert.False(GridModel.HasLineAt(groups, i % 8, i / 8));
            }
        }

        [Fact]
        public void LineOfFourLeavesALineEffectGem()
        {
            var context = Play.Board(LineOfFourOrCross);
            var swapped = context.Grid[2, 1];

            Play.Swap(context, 2, 0, 2, 1);
            // Settles until the swapped gem, now at (2,0), gets its effect.
            Play.Settle(context, () => swapped.Effect != EffectType.None);

            // Four in a row gives a Horizontal effect, kept on the gem the player moved.
            Assert.Equal(EffectType.Horizontal, swapped.Effect);
            Assert.Same(swapped, context.Grid[2, 0]);
        }

        [Fact]
        public void CrossedLinesLeaveANineCellsGem()
        {
            var context = Play.Board(LineOfFourOrCross);
            var swapped = context.Grid[3, 0];

            Play.Swap(context, 2, 0, 3, 0);
            Play.Settle(context, () => swapped.Effect != EffectType.None);

            Assert.Equal(EffectType.NineCells, swapped.Effect);
        }

        [Fact]
        public void HorizontalEffectClearsItsRowAndTheSkullOnItButNoLock()
        {
            // Row 4 gets a horizontal 3 at x 0, a locked 3 at x 1, a locked 1 at x 4 and a skull
            // at x 6; (2,5) set to 3 lets the swap line row 4 from x 0 to 2 and fire the effect.
            var context = Play.Board(Play.With("0,4=3h", "1,4=3L", "2,5=3", "4,4=1L", "6,4=3S"));
            var row = Enumerable.Range(0, 8).Where(x => x != 2).Select(x => context.Grid[x, 4]).ToArray();

            Play.Swap(context, 2, 4, 2, 5);
            Play.Settle(context);

            Assert.DoesNotContain(context.Grid.Items, item => row.Contains(item));
            // Index 38 is the skull at (6,4) and 33 the lock at (1,4), both cleared; the lock at
            // (4,4), index 36, stays although its item went.
            Assert.Null(context.Grid.FrontProps[4 * 8 + 6]);
            Assert.Null(context.Grid.FrontProps[4 * 8 + 1]);
            Assert.Equal(PropType.Lock, context.Grid.FrontProps[4 * 8 + 4].PropType);
        }

        [Fact]
        public void ConsumedGemClearsItsBlockAndSetsOffItsSpider()
        {
            // Blocks are back props and spiders dynamic ones: (0,3) and (1,3) lie in the matched
            // line, (5,5) does not.
            var context = Play.Board(Play.With("0,3=1B", "1,3=1P", "2,4=1", "5,5=3B"));

            Play.Swap(context, 2, 3, 2, 4);
            Play.Settle(context);

            Assert.Null(context.Grid.BackProps[3 * 8 + 0]);
            Assert.Null(context.Grid.DynamicProps[3 * 8 + 1]);
            Assert.NotNull(context.Grid.BackProps[5 * 8 + 5]);
        }

        [Fact]
        public void CellWithSpiderCannotBeTouched()
        {
            var context = Play.Board(Play.With("1,3=1P"));
            // Only the spider's cell refuses input; its neighbour in the row still takes it.
            Assert.False(context.Grid.CanInteract(1, 3));
            Assert.True(context.Grid.CanInteract(0, 3));
        }

        [Fact]
        public void BoardWithNoMoveIsReplaced()
        {
            // Settling inside Play.Board replaces the no-move board with a full one that has a
            // move.
            var context = Play.Board(Play.NoMoves);

            Assert.True(context.Grid.FindMove().IsValid);
            Assert.Equal(64, context.Grid.Items.Count(item => item != null));
        }

        [Fact]
        public void LockOnAHoleKeepsTheLevelFromBeingWon()
        {
            // Group 0 with hole and lock: an empty hole cell at (7,0) under a lock.
            var context = Play.Board(Play.With("7,0=0HL"));
            Assert.False(PlayingState.CheckVictory(context));
        }

        [Fact]
        public void SaveGameThenRestoreGivesBackTheSameCells()
        {
            var context = Play.Board(Play.With("0,0=1B", "3,3=2L", "5,5=4h", "7,7=0H"));
            context.SaveGame();
            // A copy is taken before Destroy and restored into a new context on the same level
            // index.
            var saved = Persistence.Clone(context.Player.SavedGames[context.LevelId]);
            context.Destroy();

            var restored = new GameContext(GameStyle.Gems, MainModel.Instance.Map.Levels[10], 10);
            restored.Player.CurrentGame = saved;
            restored.RestoreGameField();
            Play.Settle(restored);

            for (var i = 0; i < 64; i++)
            {
                Assert.Equal(saved.Cells[i], restored.Grid.GetCell(i % 8, i / 8));
            }
            // (7,7) was a group-0 hole, so index 63 holds no item after restore.
            Assert.Null(restored.Grid.Items[63]);
            Assert.Equal(EffectType.Horizontal, restored.Grid[5, 5].Effect);
        }

        [Fact]
        public void WinGivesStarsBySwapsUsedKeepsTheBestAndUnlocksTheLevel()
        {
            var context = Play.Board(Play.NoMoves, 2);
            var player = context.Player;
            // Leaves SwapCount minus GoodSwapCount swaps, which the win scores as two stars;
            // winning level index 2 makes LevelUnlocked 3.
            player.CurrentGame.SwapLimit = context.SwapCount - context.GoodSwapCount;
            MainModel.Instance.SetState(new WinGameState(context));

            Assert.Equal(2, player.LevelStars[context.LevelId]);
            Assert.Equal(3, player.LevelUnlocked);
            Assert.True(MainModel.Instance.Menu.GameMenu.Stars[1].activeSelf);
            Assert.False(MainModel.Instance.Menu.GameMenu.Stars[2].activeSelf);

            player.CurrentGame.SwapLimit = 0;
            // Winning again with no swaps left shows fewer stars, but the stored count keeps the
            // best, 2.
            MainModel.Instance.SetState(new WinGameState(context));
            Assert.Equal(2, player.LevelStars[context.LevelId]);
            Assert.False(MainModel.Instance.Menu.GameMenu.Stars[1].activeSelf);
        }

        [Fact]
        public void PersistenceKeepsSettingsAcrossAReload()
        {
            Persistence.Database.Player.HintsOn = false;
            Persistence.Database.InterstitialEnabled = false;
            Persistence.SaveUser();

            Persistence.Load();

            Assert.False(Persistence.Database.Player.HintsOn);
            Assert.False(Persistence.Database.InterstitialEnabled);
            // The database is saved under this file name.
            Assert.Equal("player.data", Persistence.Database.FileName);
        }
    }
}
