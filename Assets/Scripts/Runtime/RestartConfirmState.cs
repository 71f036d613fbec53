/*
 * Shows the restart confirmation panel and wires its yes and no buttons; Destroy unwires them. Yes
 * quits through QuitState with the save deleted, then starts the same level with restore
 * disallowed. No, and the back key, return to PauseState with the shared input controller.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class RestartConfirmState : GameState
	{
		private readonly GameContext context;
		private readonly InputController input;

		public RestartConfirmState(GameContext context, InputController input)
		{
			this.context = context;
			this.input = input;
		}

		public override void PostInitialize()
		{
			MainModel.Instance.Menu.HideAll();

			var gameMenu = MainModel.Instance.Menu.GameMenu;

			gameMenu.PanelRestart.SetActive(true);
			
			UIEventListener.Get(gameMenu.ButtonRestartNo).onClick = OnRestartNoClicked;
			UIEventListener.Get(gameMenu.ButtonRestartYes).onClick = OnRestartYesClicked;

			input.SetInputState(new ResetInputState(input, context));
		}

		public override void Destroy()
		{
			var gameMenu = MainModel.Instance.Menu.GameMenu;

			UIEventListener.Get(gameMenu.ButtonRestartNo).onClick = null;
			UIEventListener.Get(gameMenu.ButtonRestartYes).onClick = null;
		}
		
		public override void OnBack()
		{
			if (ignoreEvents)
				return;
			OnRestartNoClicked(null);
		}

		private void OnRestartYesClicked(GameObject go)
		{
			if (ignoreEvents)
				return;

			PlayButtonSound();
			// Set before switching, so further clicks during the transition are ignored.
			ignoreEvents = true;

			// restoreAllowed false makes StartPlayingState build a new board. QuitState also
			// removes the level's entry from SavedGames.
			MainModel.Instance.SetState(new QuitState(context, new StartPlayingState(context.LevelIndex, false), true));
		}

		private void OnRestartNoClicked(GameObject go)
		{
			if (ignoreEvents)
				return;

			if (go != null)
				PlayButtonSound();

			ignoreEvents = true;

			MainModel.Instance.SetState(new PauseState(context, input));
		}
	}
}
