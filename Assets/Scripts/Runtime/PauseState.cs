/*
 * Pauses a running game: on entry it shows the pause panel, resets input through ResetInputState,
 * saves the game and clears the three mana sprite pools. Resume returns to PlayingState with the
 * same context and input controller, Restart asks for confirmation through RestartConfirmState,
 * and Quit and the back key go to the main menu by way of QuitState.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class PauseState : GameState
    {
        /// <summary>
        /// Kept so that resume and restart can pass the same game and input controller to the next
        /// state.
        /// </summary>
        private readonly GameContext context;
        private readonly InputController input;

        public PauseState(GameContext context, InputController input)
        {
            this.context = context;
            this.input = input;
        }

        public override void PostInitialize()
        {
            MainModel mainModel = MainModel.Instance;
            mainModel.Menu.HideAll();

            GameMenuBinding game = mainModel.Menu.GameMenu;
            game.PanelPause.SetActive(true);

            UIEventListener.Get(game.ButtonPauseResume).onClick = OnResumeClicked;
            UIEventListener.Get(game.ButtonPauseQuit).onClick = OnQuitClicked;
            UIEventListener.Get(game.ButtonPauseRestart).onClick = OnRestartClicked;

            input.SetInputState(new ResetInputState(input, context));
            context.SaveGame();

            mainModel.ManaGrayPool.RemoveAll();
            mainModel.ManaRedPool.RemoveAll();
            mainModel.ManaBluePool.RemoveAll();
        }

        public override void Destroy()
        {
            GameMenuBinding game = MainModel.Instance.Menu.GameMenu;
            // Unbinding stops the shared pause buttons from calling into this state after it is
            // replaced.
            UIEventListener.Get(game.ButtonPauseResume).onClick = null;
            UIEventListener.Get(game.ButtonPauseQuit).onClick = null;
            UIEventListener.Get(game.ButtonPauseRestart).onClick = null;
        }

        public override void Update(float deltaTime)
        {
            if (Input.GetKeyDown(KeyCode.JoystickButton7))
            {
                // Joystick button 7 resumes with a null sender, so no click sound plays.
                OnResumeClicked(null);
            }
        }

        public override void OnBack()
        {
            if (ignoreEvents) return;
            OnQuitClicked(null);
        }

        private void OnRestartClicked(GameObject go)
        {
            if (ignoreEvents) return;
            PlayButtonSound();
            // ignoreEvents is set before SetState so that only the first of several clicks changes
            // state.
            ignoreEvents = true;
            MainModel.Instance.SetState(new RestartConfirmState(context, input));
        }

        private void OnQuitClicked(GameObject go)
        {
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            ignoreEvents = true;
            MainModel.Instance.SetState(new QuitState(context, new MainMenuState(), false));
        }

        private void OnResumeClicked(GameObject go)
        {
            if (ignoreEvents) return;
            if (go != null)
            {
                PlayButtonSound();
            }
            ignoreEvents = true;
            MainModel.Instance.SetState(new PlayingState(context, input));
        }
    }
}
