/*
 * Shows the victory overlay for two seconds, then switches to WinGameState. PostInitialize locks
 * swaps and clears the hint and selection; Update counts down the timer.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class PreWinGameState : GameState
	{
		private readonly GameContext context;
		private float time;

		public PreWinGameState(GameContext context)
		{
			this.context = context;
			// Seconds the victory overlay stays up before WinGameState.
			this.time = 2;
		}

		public override void PostInitialize()
		{
			context.Grid.ItemSwapLocked = true;
			context.ResetHint();

			context.Selection = Point.Invalid;
			MainModel.Instance.Selection.gameObject.SetActive(false);
			
			MainModel.Instance.Menu.GameMenu.PanelOverlay.SetActive(true);
			MainModel.Instance.Menu.GameMenu.LabelOverlayVictory.SetActive(true);
		}

		public override void Update(float deltaTime)
		{
			time -= deltaTime;
			if (time <= 0)
				MainModel.Instance.SetState(new WinGameState(context));
		}
	}
}
