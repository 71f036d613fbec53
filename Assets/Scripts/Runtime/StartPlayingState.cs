/*
 * Sets up a level and hands over to PlayingState. PostInitialize keeps the screen awake, shows the
 * play field with the selection, golems and hint hidden, and builds a GameContext for the level.
 * It places the star markers and power buttons, then restores the saved game when allowed or
 * starts a new one. The first Update switches to PlayingState and stores the world positions of
 * the three power buttons as mana targets.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class StartPlayingState : GameState
	{
		private GameContext context;

		private readonly int levelIndex;
		private readonly bool restoreAllowed;

		public StartPlayingState(int levelIndex, bool restoreAllowed)
		{
			this.levelIndex = levelIndex;
			this.restoreAllowed = restoreAllowed;
		}

		/// <summary>
		/// Shared empty effect map passed to GenerateItems for a new game.
		/// </summary>
		private static readonly Dictionary<EffectType, int> EmptyEffects = new Dictionary<EffectType, int>();

		public override void Initialize()
		{
			MainModel.Instance.AdSupport.TryLoadInterstitial();
		}

		public override void PostInitialize()
		{
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			var main = MainModel.Instance;

			main.Menu.HideAll();
			main.PlayField.SetActive(true);
			main.Selection.gameObject.SetActive(false);
			main.GrayGolem.gameObject.SetActive(false);
			main.RedGolem.gameObject.SetActive(false);
			main.BlueGolem.gameObject.SetActive(false);
			main.Hint.gameObject.SetActive(false);

			var levelModel = main.Map.Levels[levelIndex];

			#region Create & init context

			context = new GameContext(GameStyle.Gems, levelModel, levelIndex);

			UpdateInterface(context);
			StartGame(levelModel);

			#endregion
		}

		private void StartGame(GameLevelModel levelModel)
		{
			// Restores only when allowed and a saved entry exists with at least one cell;
			// otherwise a new game is built.
			if (restoreAllowed && context.Player.SavedGames.TryGetValue(levelModel.LevelId, out var gameData) && gameData != null && gameData.Cells.Length > 0)
			{
				context.Player.CurrentGame = Persistence.Clone(gameData);
				context.RestoreGameField();
			}
			else
			{
				// A new game clears completed tutorials before TutorialController.OnStart. It
				// registers under the level id, then generates field 0 props before items and
				// saves.
				Persistence.Database.Player.CompletedTutorials.Clear();
				context.Player.CurrentGame = context.Player.NewGame(levelModel.LevelId, levelModel.SwapLimit, 0f);
				context.Player.SavedGames[levelModel.LevelId] = context.Player.CurrentGame;
				TutorialController.OnStart(context);
				context.GenerateProps(0);
				context.GenerateItems(EmptyEffects);
				context.SaveGame();
			}
		}

		private void UpdateInterface(GameContext gameContext)
		{
			var gameMenu = MainModel.Instance.Menu.GameMenu;

			float barWidth = gameMenu.ProgressBarMoves.foregroundWidget.width;

			var pos = gameMenu.StarsBestRoot.transform.localPosition;
			// Places each star marker where the bar's remaining-swaps value crosses its threshold.
			// With bar width 400, SwapCount 40 and BestSwapCount 10: 400 * 30 / 40 - 200 = 100.
			pos.x = barWidth * ((float)(gameContext.SwapCount - gameContext.BestSwapCount) / context.SwapCount) - barWidth / 2;
			gameMenu.StarsBestRoot.transform.localPosition = pos;

			pos = gameMenu.StarsGoodRoot.transform.localPosition;
			pos.x = barWidth * ((float)(gameContext.SwapCount - gameContext.GoodSwapCount) / context.SwapCount) - barWidth / 2;
			gameMenu.StarsGoodRoot.transform.localPosition = pos;

			gameMenu.ButtonPowerNineCells.SetActive(context.LevelIndex >= 4);
			gameMenu.ButtonPowerHorizontal.SetActive(context.LevelIndex >= 5);
			gameMenu.ButtonPowerVertical.SetActive(context.LevelIndex >= 6);
		}

		public override void Update(float deltaTime)
		{
			var main = MainModel.Instance;

			// SetState is called first; the mana target lines below still run in this same call.
			main.SetState(new PlayingState(context));
			
			var gameMenu = MainModel.Instance.Menu.GameMenu;
			
			main.ManaGrayTarget = GetWorldPos(gameMenu.ButtonPowerNineCells.transform.position);
			main.ManaRedTarget = GetWorldPos(gameMenu.ButtonPowerHorizontal.transform.position);
			main.ManaBlueTarget = GetWorldPos(gameMenu.ButtonPowerVertical.transform.position);
		}

		/// <summary>
		/// Projects an interface-camera position to screen space and then into the main camera's
		/// world, zeroing z at both steps.
		/// </summary>
		static UnityEngine.Vector3 GetWorldPos(UnityEngine.Vector3 pos)
		{
			var main = MainModel.Instance;
			pos = main.InterfaceCamera.WorldToScreenPoint(pos);
			pos.z = 0;
			pos = main.MainCamera.ScreenToWorldPoint(pos);
			pos.z = 0;

			return pos;
		}
	}
}
