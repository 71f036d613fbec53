/*
 * Ends a lost game: it records the result, locks the grid, shows the lose panel with the given
 * reason and saves, then offers restarting the same level or quitting to the main menu, both by
 * way of QuitState.
 */
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class LoseGameState : GameState
    {
        private readonly GameContext context;
        private readonly string loseReason;

        public LoseGameState(GameContext context, string loseReason)
        {
            this.context = context;
            this.loseReason = loseReason;
        }

        public override void PostInitialize()
        {
            context.Player.UpdateStats(false, 0, 0, 0, false, context.Grid.CountBlockStats());
            // Locking swaps stops the grid from accepting moves while the lose panel is up.
            context.Grid.ItemSwapLocked = true;
            MainModel mainModel = MainModel.Instance;
            mainModel.Menu.HideAll();

            GameMenuBinding game = mainModel.Menu.GameMenu;
            game.PanelLose.SetActive(true);
            game.LabelLoseReason.text = loseReason;
            UIEventListener.Get(game.ButtonLoseRestart).onClick = OnRestartClicked;
            UIEventListener.Get(game.ButtonLoseQuit).onClick = OnQuitClicked;
            context.SaveGame();
        }

        public override void Destroy()
        {
            GameMenuBinding game = MainModel.Instance.Menu.GameMenu;
            // Clearing the handlers stops clicks from reaching this state after it has been
            // replaced.
            UIEventListener.Get(game.ButtonLoseRestart).onClick = null;
            UIEventListener.Get(game.ButtonLoseQuit).onClick = null;
        }

        public override void OnBack()
        {
            // A null sender skips the button sound; the ignoreEvents check in OnQuitClicked still
            // applies.
            OnQuitClicked(null);
        }

        private void OnQuitClicked(GameObject go)
        {
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            // Set before SetState so that any further click or back press is ignored and only one
            // QuitState is created.
            ignoreEvents = true;
            MainModel.Instance.SetState(new QuitState(context, new MainMenuState(), true));
        }

        private void OnRestartClicked(GameObject go)
        {
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            ignoreEvents = true;
            MainModel.Instance.SetState(new QuitState(context, new StartPlayingState(context.LevelIndex, false), true));
        }
    }
}
