/*
 * Chapter picker. PostInitialize wires a button per chapter and marks each chapter completed or
 * locked from the player's LevelUnlocked value; Destroy clears the handlers. Clicking a chapter
 * opens SelectLevelState for it. Play opens the chapter FindChapter picks. Back returns to
 * MainMenuState.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	public class SelectChapterState : GameState
	{
		public SelectChapterState() : base()
		{
		}

		public override void PostInitialize()
		{
			var mainMenu = MainModel.Instance.Menu;
			mainMenu.HideAll();

			var menu = mainMenu.MapMenu;

			menu.InitializeChapters();

			menu.PanelChapter.SetActive(true);

			// устанавливаем оставшиеся Events
			var unlocked = Persistence.Database.Player.LevelUnlocked;
			var levels = MainModel.Instance.Map.Levels;

			for (int i = 0; i < Constants.Chapters; i++)
			{
				// Copy of i, so each lambda captures its own index rather than the shared for-loop
				// variable.
				var chapterIndex = i;
				UIEventListener.Get(menu.ButtonSelectChapter[i]).onClick = _ => OnChapterClicked(chapterIndex);

				var levelIndex = chapterIndex * Constants.LevelsPerChapter;
				// Clamped for a short final chapter: with 20 levels per chapter and 50 levels,
				// chapter 2 spans indices 40 to 49.
				var lastLevelIndex = Mathf.Min(levelIndex + Constants.LevelsPerChapter - 1, levels.Length - 1);
				
				// Completed once LevelUnlocked reaches the chapter's last level number. Locked
				// while the level just before the chapter's first is above LevelUnlocked, so
				// chapter 0 is never locked.
				menu.ChapterCompleted[i].SetActive(unlocked >= levels[lastLevelIndex].LevelNumber);
				menu.ChapterLocked[i].SetActive(levelIndex > 0 && unlocked < levels[levelIndex - 1].LevelNumber);
			}

			UIEventListener.Get(menu.ButtonChapterPlay).onClick = OnPlayClicked;
			UIEventListener.Get(menu.ButtonChapterBack).onClick = OnBackClicked;
		}

		public override void Destroy()
		{
			var menu = MainModel.Instance.Menu.MapMenu;

			for (int i = 0; i < Constants.Chapters; i++)
				UIEventListener.Get(menu.ButtonSelectChapter[i]).onClick = null;

			UIEventListener.Get(menu.ButtonChapterPlay).onClick = null;
			UIEventListener.Get(menu.ButtonChapterBack).onClick = null;
		}

		public override void OnBack()
		{
			if (ignoreEvents)
				return;
			ignoreEvents = true;
			MainModel.Instance.SetState(new MainMenuState());
		}

		private void OnBackClicked(GameObject go)
		{
			if (ignoreEvents)
				return;
			PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new MainMenuState());
		}

		private void OnPlayClicked(GameObject go)
		{
			if (ignoreEvents)
				return;
			if (go != null)
				PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new SelectLevelState(FindChapter()));
		}

		/// <summary>
		/// While some level is still locked, returns the chapter of the first level whose number
		/// exceeds LevelUnlocked. With 20 levels per chapter, a first such level at index 23 gives
		/// chapter 1. Once all are unlocked, it returns the chapter of the first level without
		/// three stars. If no level matches, it returns 8.
		/// </summary>
		public static int FindChapter()
		{
			var model = MainModel.Instance.Map;
			var last = model.Levels[model.Levels.Length - 1];
			var levelUnlocked = Persistence.Database.Player.LevelUnlocked;

			if (levelUnlocked < last.LevelNumber)
			{
				for (var i = 0; i < model.Levels.Length; i++)
				{
					if (levelUnlocked < model.Levels[i].LevelNumber)
						return i / Constants.LevelsPerChapter;
				}

				return 8;
			}

			var stars = Persistence.Database.Player.LevelStars;
			for (var i = 0; i < model.Levels.Length; i++)
			{
				var level = model.Levels[i];

				// A level with no star record counts as below three stars.
				if (!stars.TryGetValue(level.LevelId, out int star) || star < 3)
					return i / Constants.LevelsPerChapter;
			}

			return 8;
		}

		private void OnChapterClicked(int chapterIndex)
		{
			if (ignoreEvents)
				return;
			PlayButtonSound();
			ignoreEvents = true;
			MainModel.Instance.SetState(new SelectLevelState(chapterIndex));
		}
	}
}
