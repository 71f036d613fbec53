/*
 * Level grid for one chapter. PostInitialize shows a button per level, with lock and stars from
 * saved progress, and gives handlers only to unlocked buttons; Destroy clears every handler.
 * Update waits a few calls, then centres the scroll view once on the last unlocked button. Play
 * starts the level FindLevel picks, and a level button starts that level; both allow a saved game
 * to be restored. Back returns to SelectChapterState.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class SelectLevelState : GameState
	{
		private readonly int chapterIndex;

		/// <summary>
		/// Update calls left before the one-time centring on activeButtonIndex.
		/// </summary>
		private int centerOnButtonDelay;
		private bool centeredOnButton;

		/// <summary>
		/// Index of the last unlocked button in this chapter. It stays -1 if none is unlocked and
		/// is clamped before use.
		/// </summary>
		private int activeButtonIndex;

		public SelectLevelState(int chapterIndex)
		{
			this.chapterIndex = chapterIndex;
			centerOnButtonDelay = 5;
			activeButtonIndex = -1;
		}

		public override void PostInitialize()
		{
			var mainMenu = MainModel.Instance.Menu;

			mainMenu.HideAll();

			var menu = mainMenu.MapMenu;

			menu.PanelLevel.SetActive(true);
			menu.InitializeButtons();

			var levelIndex = chapterIndex * Constants.LevelsPerChapter;
			
			var unlocked = Persistence.Database.Player.LevelUnlocked;
			var levels = MainModel.Instance.Map.Levels;

			// Play is shown only when the chapter's first level is unlocked: chapter 0, or the
			// previous level's number is not above LevelUnlocked.
			menu.ButtonLevelPlay.SetActive(levelIndex == 0 || !(levels[levelIndex - 1].LevelNumber > unlocked));

			for (int i = 0; i < menu.Buttons.Length; i++)
			{
				var button = menu.Buttons[i];
				// Hides every button first, so buttons beyond a short final chapter stay hidden.
				button.GameObject.SetActive(false);
			}

			// заполнение карты  
			for (int j = 0; j < menu.Buttons.Length && levelIndex + j < levels.Length; j++)
			{
				// Locked when the previous level's number exceeds LevelUnlocked; the label shows
				// the 1-based level index.
				var currentLevelIndex = levelIndex + j;
				var button = menu.Buttons[j];
				button.GameObject.SetActive(true);
				button.Label.text = StringPool.GetSimpleNumber(currentLevelIndex + 1);

				var levelLocked = currentLevelIndex > 0 && levels[currentLevelIndex - 1].LevelNumber > unlocked;
				button.SpriteLock.SetActive(levelLocked);
				// A missing star record leaves star at 0, so no stars show.
				Persistence.Database.Player.LevelStars.TryGetValue(levels[currentLevelIndex].LevelId, out int star);
				button.Star1.SetActive(!levelLocked && star > 0);
				button.Star2.SetActive(!levelLocked && star > 1);
				button.Star3.SetActive(!levelLocked && star > 2);

				// Locked buttons get no handler; because Destroy clears them all, a locked button
				// stays inert.
				if (levelLocked)
					continue;

				activeButtonIndex = j;

				// currentLevelIndex is declared inside the loop, so each lambda keeps its own
				// level.
				UIEventListener.Get(button.GameObject).onClick = _ => OnLevelClicked(currentLevelIndex);
			}

			UIEventListener.Get(menu.ButtonLevelPlay).onClick = OnPlayClicked;
			UIEventListener.Get(menu.ButtonLevelBack).onClick = OnBackClicked;

			menu.CenterOnChild.ResetMomentum();
		}

		public override void Destroy()
		{
			var menu = MainModel.Instance.Menu.MapMenu;

			for (int i = 0; i < menu.Buttons.Length; i++)
				UIEventListener.Get(menu.Buttons[i].GameObject).onClick = null;

			UIEventListener.Get(menu.ButtonLevelPlay).onClick = null;
			UIEventListener.Get(menu.ButtonLevelBack).onClick = null;
		}

		public override void Update(float deltaTime)
		{
			// Joystick button 7 acts as Play, but only while the Play button is visible.
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.JoystickButton7) && MainModel.Instance.Menu.MapMenu.ButtonLevelPlay.activeSelf)
				OnPlayClicked(null);

			if (centeredOnButton)
				return;

			centerOnButtonDelay--;
			if (centerOnButtonDelay > 0)
				return;

			centeredOnButton = true;
			// Clamping turns the -1 left when no button was unlocked into 0.
			activeButtonIndex = Mathf.Clamp(activeButtonIndex, 0, MainModel.Instance.Map.Levels.Length - 1);
			var menu = MainModel.Instance.Menu.MapMenu;
			menu.CenterOnChild.CenterOn(menu.Buttons[activeButtonIndex].GameObject.transform);
		}

		public override void OnBack()
		{
			if (ignoreEvents)
				return;
			ignoreEvents = true;
			MainModel.Instance.SetState(new SelectChapterState());
		}

		private void OnBackClicked(GameObject go)
		{
			if (ignoreEvents)
				return;
			PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new SelectChapterState());
		}

		private void OnPlayClicked(GameObject go)
		{
			if (ignoreEvents)
				return;
			if (go != null)
				PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new StartPlayingState(FindLevel(chapterIndex), true));
		}

		/// <summary>
		/// Searches only this chapter's range, start to end. With 10 levels per chapter, chapter 1
		/// spans 10 to 19. If level 19 is not yet unlocked, it returns the first index whose number
		/// exceeds LevelUnlocked; otherwise the first without three stars. It falls back to end.
		/// </summary>
		public static int FindLevel(int chapterIndex)
		{
			var start = chapterIndex * Constants.LevelsPerChapter;
			var levels = MainModel.Instance.Map.Levels;
			var end = Mathf.Min(start + Constants.LevelsPerChapter - 1, levels.Length - 1);
			var unlocked = Persistence.Database.Player.LevelUnlocked;

			if (unlocked < levels[end].LevelNumber)
			{
				for (var i = start; i <= end; i++)
				{
					if (levels[i].LevelNumber > unlocked)
						return i;
				}

				return end;
			}

			var stars = Persistence.Database.Player.LevelStars;
			for (var i = start; i <= end; i++)
			{
				// A missing record leaves star at 0, which counts as below three.
				stars.TryGetValue(levels[i].LevelId, out int star);
				if (star < 3)
					return i;
			}

			return end;
		}

		private void OnLevelClicked(int levelIndex)
		{
			if (ignoreEvents)
				return;
			PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new StartPlayingState(levelIndex, true));
		}
	}
}
