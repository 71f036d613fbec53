/*
 * Runs the game while a level is being played. PostInitialize shows the game panels, wires the
 * pause and power buttons, and sets the power highlights and mana labels. Each frame, Update
 * forwards input, advances the context, autosaves on a countdown and refreshes the moves bar. Once
 * the grid is settled, it checks for a cleared board (win) or used-up swaps (loss). Destroy
 * removes the button handlers that PostInitialize set. The InputController is handed on to
 * PauseState, which lets the same controller carry over.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;

namespace Assets.Scripts.Runtime
{
	public class PlayingState : GameState
	{
		private readonly GameContext context;
		private readonly InputController input;

		/// <summary>
		/// Seconds left until the next autosave. UpdateSerialization counts it down and sets it
		/// back to Constants.SerializationTime after each save.
		/// </summary>
		private float serializationTime;
		/// <summary>
		/// Last rounded moves percentage drawn on the bar, so the bar and stars are redrawn only
		/// when that value changes.
		/// </summary>
		private float visibleMovesProgress;

		public PlayingState(GameContext context)
		{
			this.context = context;
			input = new InputController();
		}

		/// <summary>
		/// Uses an InputController given by the caller instead of making a new one, as PauseState
		/// receives this state's controller.
		/// </summary>
		public PlayingState(GameContext context, InputController input)
		{
			this.context = context;
			this.input = input;
		}

		public override void PostInitialize()
		{
			// Input starts in ResetInputState, which goes idle only after all touches are lifted,
			// so a touch still held from the previous screen does not act on the board.
			input.SetInputState(new ResetInputState(input, context));
			serializationTime = Constants.SerializationTime;

			var main = MainModel.Instance;

			// hide all windows
			main.Menu.HideAll();
			var gameMenu = main.Menu.GameMenu;
			gameMenu.PanelGameStatic.SetActive(true);
			gameMenu.PanelGameDynamicTop.SetActive(true);

			// Every onClick set here is cleared in Destroy; a new button wired here needs a
			// matching null there.
			UIEventListener.Get(gameMenu.ButtonPause).onClick = OnPauseClicked;

			UIEventListener.Get(gameMenu.ButtonPowerNineCells).onClick = go => OnPowerClicked(go, EffectType.NineCells);
			// Power buttons unlock by level index: nine-cells from index 4, horizontal from 5,
			// vertical from 6. Each highlight shows when that colour's mana reaches its
			// Constants.MapMana threshold.
			gameMenu.ButtonPowerNineCells.SetActive(context.LevelIndex >= 4);
			gameMenu.HighlightPowerNineCells.SetActive(context.Player.CurrentGame.Mana[ManaType.Gray] >= Constants.MapMana[ManaType.Gray]);
			gameMenu.LabelManaNineCells.text = StringPool.GetSimpleNumber(context.Player.CurrentGame.Mana[ManaType.Gray]);

			UIEventListener.Get(gameMenu.ButtonPowerHorizontal).onClick = go => OnPowerClicked(go, EffectType.Horizontal);
			gameMenu.ButtonPowerHorizontal.SetActive(context.LevelIndex >= 5);
			gameMenu.HighlightPowerHorizontal.SetActive(context.Player.CurrentGame.Mana[ManaType.Red] >= Constants.MapMana[ManaType.Red]);
			gameMenu.LabelManaHorizontal.text = StringPool.GetSimpleNumber(context.Player.CurrentGame.Mana[ManaType.Red]);

			UIEventListener.Get(gameMenu.ButtonPowerVertical).onClick = go => OnPowerClicked(go, EffectType.Vertical);
			gameMenu.ButtonPowerVertical.SetActive(context.LevelIndex >= 6);
			gameMenu.HighlightPowerVertical.SetActive(context.Player.CurrentGame.Mana[ManaType.Blue] >= Constants.MapMana[ManaType.Blue]);
			gameMenu.LabelManaVertical.text = StringPool.GetSimpleNumber(context.Player.CurrentGame.Mana[ManaType.Blue]);
			
			// Forced, so the bar and stars are drawn even when the computed percentage equals the
			// default visibleMovesProgress of 0.
			UpdateMovesProgress(true);

			TutorialController.OnContinue(context);
		}

		public override void Destroy()
		{
			var gameMenu = MainModel.Instance.Menu.GameMenu;

			UIEventListener.Get(gameMenu.ButtonPause).onClick = null;

			UIEventListener.Get(gameMenu.ButtonPowerHorizontal).onClick = null;
			
			UIEventListener.Get(gameMenu.ButtonPowerVertical).onClick = null;
			
			UIEventListener.Get(gameMenu.ButtonPowerNineCells).onClick = null;
		}

		public override void Update(float deltaTime)
		{
			// Joystick button 7 acts as pause; passing null skips the click sound.
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.JoystickButton7))
				OnPauseClicked(null);
			input.Update(deltaTime);

			var time = UnityEngine.Time.time;

			context.Update(deltaTime, time);

			UpdateSerialization(deltaTime);

			UpdateMovesProgress(false);

			#region Check if game in progress
			// Win and loss are judged only when the grid is ready and no actions are running, so
			// moves still resolving finish first.
			if (!context.Grid.IsReady || context.ActionsInProgress)
				return;

			if (CheckVictory(context))
			{
				MainModel.Instance.SetState(new PreWinGameState(context));
				return;
			}

			// Loss needs both an exhausted swap limit and a level with IsSwapLimited set.
			if (context.Player.CurrentGame.SwapLimit <= 0 && context.IsSwapLimited)
			{
				MainModel.Instance.SetState(new LoseGameState(context, Localization.Get("Lose Mana")));
				return;
			}
			#endregion
		}

		/// <summary>
		/// Returns false as soon as any cell holds a dynamic prop, a front prop or a back prop
		/// other than a Hole. On a cleared board it moves to the next field and has side effects,
		/// so call it once per check. For example, with FieldCount 3 and FieldIndex 0, FieldIndex
		/// becomes 1, props for field 1 are generated and it returns false; from index 2 it returns
		/// true.
		/// </summary>
		public static bool CheckVictory(GameContext context)
		{
			var backProps = context.Grid.BackProps;
			var frontProps = context.Grid.FrontProps;
			var dynamicProps = context.Grid.DynamicProps;

			for (var i = 0; i < dynamicProps.Length; i++)
			{
				// Holes do not block victory. Any other back, front or dynamic prop in a
				// cell does.
				if (dynamicProps[i] != null || (backProps[i] != null && backProps[i].PropType != PropType.Hole) || frontProps[i] != null)
					return false;
			}

			// Pre-increment: FieldIndex advances even when the last field is cleared.
			if (++context.Player.CurrentGame.FieldIndex >= context.FieldCount)
				return true;

			Sounds.PlaySound("PropRespawn");
			context.GenerateProps(context.Player.CurrentGame.FieldIndex);
			context.Grid.WorldVersion++;

			return false;
		}

		public override void OnBack()
		{
			// ignoreEvents is set once a transition starts, so repeated back presses do not start
			// another state.
			if (ignoreEvents)
				return;
			OnPauseClicked(null);
		}

		private void UpdateSerialization(float deltaTime)
		{
			// Saves about every Constants.SerializationTime seconds of play, and tries to load an
			// interstitial at the same moment.
			serializationTime -= deltaTime;
			if (serializationTime > 0)
				return;

			serializationTime = Constants.SerializationTime;
			context.SaveGame();
			MainModel.Instance.AdSupport.TryLoadInterstitial();
		}

		private void OnPowerClicked(UnityEngine.GameObject go, EffectType effectType)
		{
			if (ignoreEvents)
				return;

			if (go != null)
				PlayButtonSound();

			PowerController power;
			// An effect type with no entry in context.Powers does nothing.
			if (context.Powers.TryGetValue(effectType, out power))
				power.Activate();
		}

		private void OnPauseClicked(UnityEngine.GameObject go)
		{
			if (ignoreEvents)
				return;

			if (go != null)
				PlayButtonSound();

			// Set before switching, so a second click or back press arriving first is ignored.
			ignoreEvents = true;
			MainModel.Instance.SetState(new PauseState(context, input));
		}

		/// <summary>
		/// Bar value is the share of swaps left, rounded to whole percent: SwapLimit 12 of
		/// SwapCount 40 gives 30 and a bar of 0.3. Moves used is then 28; a star group turns
		/// half-transparent grey once moves used exceeds BestSwapCount or GoodSwapCount.
		/// </summary>
		private void UpdateMovesProgress(bool forced)
		{
			var limit = context.Player.CurrentGame.SwapLimit;
			var moveProgress = UnityEngine.Mathf.Round(limit * 100f / context.SwapCount);

			if (UnityEngine.Mathf.Approximately(moveProgress, visibleMovesProgress) && !forced)
				return;

			visibleMovesProgress = moveProgress;

			var gameMenu = MainModel.Instance.Menu.GameMenu;
			gameMenu.ProgressBarMoves.value = moveProgress / 100;

			var progress = context.SwapCount - context.Player.CurrentGame.SwapLimit;
			for (var i = 0; i < gameMenu.StarsBest.Length; i++)
				gameMenu.StarsBest[i].color = progress > context.BestSwapCount ? new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0.5f) : UnityEngine.Color.white;

			for (var i = 0; i < gameMenu.StarsGood.Length; i++)
				gameMenu.StarsGood[i].color = progress > context.GoodSwapCount ? new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0.5f) : UnityEngine.Color.white;
		}
	}
}
