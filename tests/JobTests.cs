/*
 * Drives the whole game from outside through Play and Host, the way a player would. Each test
 * starts the scene with Play.Start, sends text commands such as clicks, taps, drags and keys, and
 * lets time pass with Host.Frames. It then checks the text Play.Show prints for the screen, or the
 * player data Persistence holds. Boards come from Play.Save, which stores a saved game before the
 * level opens, so the level restores that board. The tests share the static database and the
 * console, and the assembly runs them one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using Example;
using GameModel;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test a job, as a player uses it from the start: clicks on the scene's buttons, touches
    /// on the board, keys, and what the screen shows or what was saved.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Play's no-move board with (0,3) set to group 1 under a block, and (1,3) and (2,4) set to
        /// group 1. Swapping (2,4) with (2,3) lines up row 3 from x 0 to 2 and clears that block;
        /// the drag at 5,6 down that With keeps is still there too.
        /// </summary>
        private static readonly string[] LineOfThreeOverBlock = Play.With("0,3=1B", "1,3=1", "2,4=1");

        /// <summary>
        /// Read anew on each use, so it follows whatever database the last Persistence.Load in
        /// Play.Start set up.
        /// </summary>
        private static PlayerData Player
        {
            get { return Persistence.Database.Player; }
        }

        [Fact]
        public void StartUpReachesTheMainMenuInEnglish()
        {
            Play.Start();
            var screen = Play.Show();
            Assert.StartsWith("Panel: ButtonPlay", screen);
            Assert.Contains("LabelHints \"Hints: On\"", screen);
        }

        [Fact]
        public void StartUpShowsRussianOnARussianMachine()
        {
            // Set before the start so the scene picks its language from this culture.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("ru-RU");
            try
            {
                Play.Start();
            }
            finally
            {
                // Reset in finally so the Russian culture does not carry into later tests, even
                // when the start fails; the screen keeps the language it chose at start.
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
            Assert.Contains("LabelHints \"Подсказки: вкл.\"", Play.Show());
        }

        [Fact]
        public void MainMenuTogglesAreKeptAfterARestart()
        {
            Play.Start();
            // Each click flips one setting from its default: sound and music off, hints off, ads
            // to banner.
            Play.Run("click ButtonSound");
            Play.Run("click ButtonMusic");
            Play.Run("click ButtonHints");
            Play.Run("click ButtonAds");

            // Starts again on the same save folder, so the new scene must read the toggles back
            // from it.
            Play.Start(Play.DataDir);

            var screen = Play.Show();
            Assert.Contains("ButtonSound [ButtonSoundOff]", screen);
            Assert.Contains("ButtonMusic [ButtonMusicOff]", screen);
            Assert.Contains("\"Hints: Off\"", screen);
            Assert.Contains("\"Ads: Banner\"", screen);
        }

        [Fact]
        public void RateAndTwitterOpenTheirPages()
        {
            Play.Start();
            // Opening a page is printed to standard output, so the clicks and the following 0.2
            // seconds of frames run inside Output, which captures anything they print.
            var output = Play.Output(() =>
            {
                Play.Run("click ButtonRate");
                Play.Run("click ButtonTwitter");
                Host.Frames(0.2f);
            });
            Assert.Contains("Open URL: market://details", output);
            Assert.Contains("/oauth/authorize?oauth_token=", output);
            // The rate click also turns the vote prompt off.
            Assert.True(Player.DisabledVote);
        }

        [Fact]
        public void BackOnTheMainMenuQuits()
        {
            Play.Start();
            // Escape is the back key; on the main menu it sets Application.isQuitting rather than
            // opening a panel.
            Play.Run("key Escape");
            Assert.True(Application.isQuitting);
        }

        [Fact]
        public void ChapterMapShowsMarksAndOpensTheLevelMap()
        {
            Play.Start();
            // With 40, levels up to 41 are open: chapter 1 (levels 1 to 40) shows completed,
            // chapter 2 open and chapter 3 locked.
            Player.LevelUnlocked = 40;
            Play.Run("click ButtonPlay");
            var chapters = Play.Show();
            Assert.Contains("ButtonSelectChapter 1 (Completed);", chapters);
            Assert.Contains("ButtonSelectChapter 2;", chapters);
            Assert.Contains("ButtonSelectChapter 3 (Lock);", chapters);

            // Goes to the chapter holding the next playable level, here level 41 open and 42
            // locked.
            Play.Run("click ButtonChapterPlay");
            var levels = Play.Show();
            Assert.Contains("[level 41]", levels);
            Assert.Contains("[level 42 (Lock)]", levels);

            // The gamepad's start button plays only where the Play button shows.
            Play.Run("click ButtonLevelBack");
            Play.Run("click ButtonSelectChapter 3");
            Play.Run("key JoystickButton7");
            Assert.Contains("[level 81 (Lock)]", Play.Show());
            // Chapter 3 starts at level 81, which is locked, so no game is created.
            Assert.Null(Player.CurrentGame);

            Play.Run("click ButtonLevelBack");
            Play.Run("click ButtonChapterBack");
            // Two backs lead from the level map through the chapter map to the main menu, whose
            // screen starts with "Panel:".
            Assert.StartsWith("Panel:", Play.Show());
        }

        [Fact]
        public void LevelMapShowsStarsAndPlayStartsTheNextLevel()
        {
            Play.Start();
            // LevelUnlocked 1 opens levels 1 and 2; two stars on L001 show as Star 1 and Star 2 on
            // its button.
            Player.LevelUnlocked = 1;
            Player.LevelStars["L001"] = 2;
            Play.Run("click ButtonPlay");
            Play.Run("click ButtonSelectChapter 1");
            var levels = Play.Show();
            Assert.Contains("[level 1 (Star 1, Star 2)]", levels);
            Assert.Contains("[level 2]", levels);
            Assert.Contains("[level 3 (Lock)]", levels);

            // Play starts the next level to play, L002, not the one already won.
            Play.Run("click ButtonLevelPlay");
            Assert.Equal("L002", Player.CurrentGame.LevelId);
            Assert.Contains("Board:", Play.Show());
        }

        [Fact]
        public void LevelShowsPropsAndSwapsByTapTapAndByDrag()
        {
            Play.Start();
            // The extra block at (6,0) is untouched by the move, so a block remains after row 3's
            // is cleared and the level goes on, unlike the win test's board.
            Play.Save(1, Play.With("0,3=1B", "1,3=1", "2,4=1", "6,0=1B"));
            Play.OpenLevel(1);
            Assert.Contains("\n3  1 B ", Play.Show());

            // Two taps on neighbours swap (2,4) with (2,3), making the line in row 3.
            Play.Run("tap 2 4");
            Play.Run("tap 2 3");
            Host.Frames(2f);
            // One kept swap takes one off the limit: 16 becomes 15, and the moves bar shows 15/16,
            // rounded to 94%.
            Assert.Equal(15, Player.CurrentGame.SwapLimit);
            Assert.DoesNotContain("\n3  1 B ", Play.Show());
            Assert.Contains("ProgressBarMoves 94%", Play.Show());

            // Swaps (5,6) with (5,7), moving group 6 down into row 7 beside the 6s at x 3 and 4.
            Play.Run("drag 5 6 down");
            Host.Frames(2f);
            Assert.Equal(14, Player.CurrentGame.SwapLimit);
        }

        [Fact]
        public void HintShowsAMoveAfterTheDelay()
        {
            Play.Start();
            Play.Save(1, LineOfThreeOverBlock);
            Play.OpenLevel(1);
            Assert.DoesNotContain("hint", Play.Show());
            // No hint shows before this delay; after HintDelayTime of frames the board text names
            // one.
            Host.Frames(Assets.Scripts.Model.Constants.HintDelayTime);
            Assert.Contains("Board: hint ", Play.Show());
        }

        [Fact]
        public void PowerButtonAppearsWithItsTutorialAndIsFreeThere()
        {
            Play.Start();
            // Opens levels up to 5, the level whose screen brings the nine-cells power button and
            // its tutorial.
            Player.LevelUnlocked = 4;
            Play.OpenLevel(5);
            var screen = Play.Show();
            Assert.Contains("ButtonPowerNineCells;", screen);
            Assert.DoesNotContain("ButtonPowerHorizontal;", screen);
            Assert.Contains("PanelTutorial: LabelTutorial \"Tap the power", screen);

            // Using the power during its tutorial closes the tutorial and marks it done.
            Play.Run("click ButtonPowerNineCells");
            Host.Frames(1f);
            Assert.DoesNotContain("PanelTutorial", Play.Show());
            Assert.True(Player.CompletedTutorials[TutorialType.PowerNineCells]);
            // The player's coins and the game's coins stay equal, so the power cost nothing here.
            Assert.Equal(0, Player.Coins - Player.CurrentGame.Coins);
        }

        [Theory]
        [InlineData(2, false)]
        [InlineData(5, true)]
        public void PowerHighlightShowsOnlyWithItsButton(int levelNumber, bool shown)
        {
            Play.Start();
            Play.Save(levelNumber, LineOfThreeOverBlock);
            // Fills the saved game's gray mana to the map's full amount, so the power is charged
            // wherever its button exists; level 2 has no button and so shows no highlight either.
            Player.SavedGames[MainModel.Instance.Map.Levels[levelNumber - 1].LevelId].Mana[ManaType.Gray] = Assets.Scripts.Model.Constants.MapMana[ManaType.Gray];
            Play.OpenLevel(levelNumber);
            var screen = Play.Show();
            Assert.Equal(shown, screen.Contains("ButtonPowerNineCells (HighlightPowerNineCells);"));
            Assert.Equal(shown, screen.Contains("HighlightPower"));
        }

        [Theory]
        [InlineData("ButtonWinContinue", "L002")]
        [InlineData("ButtonWinRestart", "L001")]
        [InlineData("ButtonWinQuit", null)]
        public void WinShowsStarsUnlocksAndLeaves(string button, string nextLevel)
        {
            Play.Start();
            Play.Save(1, LineOfThreeOverBlock);
            Play.OpenLevel(1);
            Play.Run("tap 2 4");
            Play.Run("tap 2 3");
            // 1.5 seconds bring the victory overlay, two more the win panel with all three stars.
            Host.Frames(1.5f);
            Assert.Contains("LabelOverlayVictory", Play.Show());
            Host.Frames(2f);
            Assert.StartsWith("PanelWin: Stars 1; Stars 2; Stars 3; ", Play.Show());
            // Play.Save left LevelUnlocked at 0 for level 1; the win raises it to 1, opening level
            // 2.
            Assert.Equal(1, Player.LevelUnlocked);
            Assert.Equal(3, Player.LevelStars["L001"]);

            Play.Run("click " + button);
            Host.Frames(0.5f);
            // Continue plays L002, restart replays L001 and quit leaves with no current game, so a
            // board shows only when a level id is expected.
            Assert.Equal(nextLevel, Player.CurrentGame == null ? null : Player.CurrentGame.LevelId);
            Assert.NotEqual(nextLevel == null, Play.Show().Contains("Board:"));
        }

        [Theory]
        [InlineData("ButtonBegRateYes", true, true)]
        [InlineData("ButtonBegRateNo", false, false)]
        [InlineData("ButtonBegRateDisable", true, false)]
        public void RatePromptComesWhenDueOnContinue(string button, bool disabled, bool casted)
        {
            Play.Start();
            // On level 5 the rate prompt comes after the win, and Player.LevelVote records 5.
            Play.Save(5, LineOfThreeOverBlock);
            Play.OpenLevel(5);
            Play.Run("tap 2 4");
            Play.Run("tap 2 3");
            // Four seconds cover the overlay and the win panel, as the win test's 1.5 plus 2 do.
            Host.Frames(4f);
            Play.Run("click ButtonWinContinue");
            Host.Frames(0.2f);
            Assert.StartsWith("PanelBegRate:", Play.Show());

            // Yes opens the store page and casts the vote, No does neither, and Disable only turns
            // the prompt off; each choice then goes on to L006.
            var output = Play.Output(() => Play.Run("click " + button));
            Assert.Equal(casted, output.Contains("market://"));
            Assert.Equal(disabled, Player.DisabledVote);
            Assert.Equal(casted, Player.CastedVote);
            Assert.Equal(5, Player.LevelVote);
            Assert.Equal("L006", Player.CurrentGame.LevelId);
        }

        [Fact]
        public void LoseOutOfSwapsOffersRestartAndQuit()
        {
            Play.Start();
            // A limit of 1 means the drag uses the last swap, and the level is lost with its block
            // still on the board.
            Play.Save(1, LineOfThreeOverBlock, 1);
            Play.OpenLevel(1);
            Play.Run("drag 5 6 down");
            Host.Frames(3f);
            Assert.StartsWith("PanelLose: LabelLoseReason \"Out of swaps!\"", Play.Show());
            Assert.Equal(1, Player.LoseCounter["L001"]);

            Play.Run("click ButtonLoseRestart");
            Host.Frames(0.5f);
            // Restart gives back the level's own limit from the scene's map, not the 1 the save
            // held.
            Assert.Equal(Example.Scene.Main.GetComponent<Assets.Scripts.Model.GameMapModel>().Levels[0].SwapLimit, Player.CurrentGame.SwapLimit);
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsKeepingTheSave()
        {
            Play.Start();
            Play.Save(1, LineOfThreeOverBlock);
            Play.OpenLevel(1);
            // Escape during play opens the pause panel; resume returns to the game's static panel.
            Play.Run("key Escape");
            Assert.StartsWith("PanelPause:", Play.Show());
            Play.Run("click ButtonPauseResume");
            Assert.StartsWith("PanelGameStatic:", Play.Show());

            Play.Run("click ButtonPause");
            Play.Run("click ButtonPauseRestart");
            Assert.StartsWith("PanelRestart:", Play.Show());
            // No on the restart question goes back to pause, not to the game.
            Play.Run("click ButtonRestartNo");
            Assert.StartsWith("PanelPause:", Play.Show());

            Play.Run("click ButtonPauseQuit");
            Assert.StartsWith("Panel:", Play.Show());
            // Quitting keeps the save: index 3 * 8 = 24 is cell (0,3), still blocked, and
            // reopening shows it.
            Assert.Equal(PropType.Block, Player.SavedGames["L001"].Cells[3 * 8].PropType);
            Play.OpenLevel(1);
            Assert.Contains("\n3  1 B ", Play.Show());

            Play.Run("click ButtonPause");
            Play.Run("click ButtonPauseRestart");
            // Yes restarts the level, so the saved board with its blocked row 3 no longer shows.
            Play.Run("click ButtonRestartYes");
            Host.Frames(2f);
            Assert.DoesNotContain("\n3  1 B ", Play.Show());
        }

        [Fact]
        public void LevelIsSavedEveryFifteenSeconds()
        {
            Play.Start();
            Play.Save(1, LineOfThreeOverBlock);
            Play.OpenLevel(1);
            Play.Run("drag 5 6 down");
            // The drag uses one swap; waiting SerializationTime lets the timed save run, and
            // reloading the database shows 15 swaps were written.
            Host.Frames(Assets.Scripts.Model.Constants.SerializationTime);

            Persistence.Load();
            Assert.Equal(15, Persistence.Database.Player.SavedGames["L001"].SwapLimit);
        }

        [Fact]
        public void ScreenshotsAreWrittenForEverySizeAndLevel()
        {
            // A folder of its own, also made current, since the pictures go under a relative
            // ScreenShots folder.
            var folder = Path.Combine(Path.GetTempPath(), "game-shots-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                Application.persistentDataPath = folder;
                Persistence.Load();
                // Runs the program's screenshots mode with that folder as its data; the 45
                // pictures cover every size and level it shoots.
                Program.Main(new[] { "screenshots", "--data", folder });
                var shots = Directory.GetFiles("ScreenShots", "*.png", SearchOption.AllDirectories);
                Assert.Equal(45, shots.Length);
                Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes("ScreenShots/480x854/Screen-112.png")[..4]);
                // The last scene shows no golem, not those of the scenes before it.
                var model = MainModel.Instance;
                Assert.DoesNotContain(new[] { model.GrayGolem, model.RedGolem, model.BlueGolem }, golem => golem.gameObject.activeSelf);

                // A second run in the same folder writes every picture again.
                foreach (var shot in shots)
                {
                    // Old write times let the check after the second run tell rewritten files from
                    // kept ones.
                    File.SetLastWriteTime(shot, new DateTime(2000, 1, 1));
                }
                Program.Main(new[] { "screenshots", "--data", folder });
                Assert.All(shots, shot => Assert.True(File.GetLastWriteTime(shot).Year > 2000));
            }
            finally
            {
                // The current directory is process-wide, so it is put back even when an assert
                // fails.
                Directory.SetCurrentDirectory(current);
            }
        }
    }
}
