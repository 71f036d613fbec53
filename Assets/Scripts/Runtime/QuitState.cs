/*
 * Ends a game session. On entry it restores the system sleep timeout, destroys the context, clears
 * the current game, removes the level's save when asked, and writes the database. On the next
 * Update it switches to the state the caller supplied.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class QuitState : GameState
	{
		private readonly GameContext context;
		readonly GameState nextState;
		readonly bool deleteSaveGame;

		public QuitState(GameContext context, GameState nextState, bool deleteSaveGame)
		{
			this.nextState = nextState;
			this.deleteSaveGame = deleteSaveGame;
			this.context = context;
		}

		public override void PostInitialize()
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			context.Destroy();

			context.Player.CurrentGame = null;
			if (deleteSaveGame)
				context.Player.SavedGames.Remove(context.LevelId);
			Persistence.SaveDatabase();
		}

		public override void Update(float deltaTime)
		{
			MainModel.Instance.SetState(nextState);
		}
	}
}
