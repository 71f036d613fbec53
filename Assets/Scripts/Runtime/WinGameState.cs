/*
 * PostInitialize scores the finished level, updates the player's progress and shows the win panel
 * with one handler per button. Every handler ends in Leave, which hands a QuitState carrying the
 * next state to the main model. Destroy clears the handlers.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// The win panel: stars by the swaps used, the best stars kept, the next level unlocked, then
    /// Continue, Restart or Quit, each quitting the level and deleting its save.
    /// </summary>
    public class WinGameState : GameState
    {
        private readonly GameContext context;

        public WinGameState(GameContext context)
        {
            this.context = context;
        }

        public override void PostInitialize()
        {
            var player = context.Player;
            var level = MainModel.Instance.Map.Levels[context.LevelIndex];
            // The swaps used are the starting allowance minus what is left. For example, 20 swaps
            // with 8 left gives 12 used; with a best of 10 and a good of 14 that earns 2 stars.
            var swapsUsed = context.SwapCount - player.CurrentGame.SwapLimit;
            var stars = swapsUsed <= context.BestSwapCount ? 3 : swapsUsed <= context.GoodSwapCount ? 2 : 1;

            int oldStars;
            // The stored stars are only ever raised, so replaying worse keeps the earlier result.
            if (!player.LevelStars.TryGetValue(context.LevelId, out oldStars) || oldStars < stars)
            {
                player.LevelStars[context.LevelId] = stars;
            }
            // Max keeps replaying an earlier level from lowering the unlocked level.
            player.LevelUnlocked = Mathf.Max(player.LevelUnlocked, level.LevelNumber);
            player.UpdateStats(true, player.CurrentGame.Coins, 0, stars, false, 0);

            MainModel mainModel = MainModel.Instance;
            mainModel.Menu.HideAll();
            GameMenuBinding game = mainModel.Menu.GameMenu;
            game.PanelWin.SetActive(true);
            // The first `stars` star objects are shown and the rest hidden.
            for (int i = 0; i < game.Stars.Length; i++)
            {
                game.Stars[i].SetActive(i < stars);
            }

            UIEventListener.Get(game.ButtonWinContinue).onClick = OnContinueClicked;
            UIEventListener.Get(game.ButtonWinRestart).onClick = OnRestartClicked;
            UIEventListener.Get(game.ButtonWinQuit).onClick = OnQuitClicked;
        }

        public override void Destroy()
        {
            GameMenuBinding game = MainModel.Instance.Menu.GameMenu;
            UIEventListener.Get(game.ButtonWinContinue).onClick = null;
            UIEventListener.Get(game.ButtonWinRestart).onClick = null;
            UIEventListener.Get(game.ButtonWinQuit).onClick = null;
        }

        public override void OnBack()
        {
            // Back acts as Quit. The null object means no button sound is played.
            OnQuitClicked(null);
        }

        private void OnContinueClicked(GameObject go)
        {
            var levels = MainModel.Instance.Map.Levels;
            // After the last level the game goes to chapter select instead of a next level.
            GameState next = context.LevelIndex + 1 < levels.Length
                ? (GameState)new StartPlayingState(context.LevelIndex + 1, true)
                : new SelectChapterState();
            var player = context.Player;
            // The rate prompt is inserted before the chosen next state once the unlocked level is
            // at least 5 past LevelVote.
            if (!player.DisabledVote && player.LevelUnlocked >= player.LevelVote + 5)
            {
                next = new BegRateGameState(context, next);
            }
            Leave(go, next);
        }

        private void OnRestartClicked(GameObject go)
        {
            Leave(go, new StartPlayingState(context.LevelIndex, false));
        }

        private void OnQuitClicked(GameObject go)
        {
            Leave(go, new MainMenuState());
        }

        private void Leave(GameObject go, GameState next)
        {
            // The flag is set on the first leave, so a second click can't start another QuitState.
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            ignoreEvents = true;
            MainModel.Instance.SetState(new QuitState(context, next, true));
        }
    }
}
