/*
 * Levels at index 4, 5 and 6 carry the nine-cell, horizontal and vertical power tutorials. A
 * tutorial stays pending until the player's CompletedTutorials holds true for it. While it is
 * pending, its power costs nothing and the panel is shown on start and continue. The first use of
 * that same power marks the tutorial done and hides the panel.
 */
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// The power tutorials: the level where a power button first appears shows how to use it, and
	/// the power is free until it has been used there.
	/// </summary>
	public static class TutorialController
	{
		private static TutorialType PowerTutorial (int levelIndex, out EffectType effectType)
		{
			// Any other level index gives None for both the tutorial and the effect, so nothing
			// there is pending or free.
			switch (levelIndex) {
			case 4:
				effectType = EffectType.NineCells;
				return TutorialType.PowerNineCells;
			case 5:
				effectType = EffectType.Horizontal;
				return TutorialType.PowerHorizontal;
			case 6:
				effectType = EffectType.Vertical;
				return TutorialType.PowerVertical;
			default:
				effectType = EffectType.None;
				return TutorialType.None;
			}
		}

		private static bool IsPending (GameContext context, out TutorialType tutorial, out EffectType effectType)
		{
			tutorial = PowerTutorial (context.LevelIndex, out effectType);
			bool completed;
			// A missing entry and an entry of false both count as pending.
			return tutorial != TutorialType.None && !(context.Player.CompletedTutorials.TryGetValue (tutorial, out completed) && completed);
		}

		public static bool IsPowerFree (GameContext context, EffectType effectType)
		{
			TutorialType tutorial;
			EffectType tutorialEffect;
			return IsPending (context, out tutorial, out tutorialEffect) && tutorialEffect == effectType;
		}

		public static void OnPowerActivated (GameContext context, EffectType effectType)
		{
			TutorialType tutorial;
			EffectType tutorialEffect;
			// Using a different power on a tutorial level leaves the tutorial pending and the
			// panel up.
			if (!IsPending (context, out tutorial, out tutorialEffect) || tutorialEffect != effectType)
				return;
			// From now on IsPending is false for this level, so the power is charged again and the
			// panel is not shown.
			context.Player.CompletedTutorials [tutorial] = true;
			MainModel.Instance.Menu.TutorialMenu.HideAll ();
		}

		public static void OnStart (GameContext context)
		{
			Show (context);
		}

		public static void OnContinue (GameContext context)
		{
			Show (context);
		}

		private static void Show (GameContext context)
		{
			TutorialType tutorial;
			EffectType effectType;
			if (!IsPending (context, out tutorial, out effectType))
				return;
			var menu = MainModel.Instance.Menu.TutorialMenu;
			menu.PanelTutorial.SetActive (true);
			// The key is built from the enum name; PowerNineCells, for example, looks up "Tutorial
			// PowerNineCells".
			menu.LabelTutorial.text = Localization.Get ("Tutorial " + tutorial);
		}
	}
}
