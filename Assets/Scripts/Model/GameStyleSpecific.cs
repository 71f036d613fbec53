/*
 * Serializable per-style record holding the sound names for moves, falls, wipes, combos and each
 * line or area effect, keyed by GameStyle.
 */
using GameModel;
using System;

namespace Assets.Scripts.Model
{
	[Serializable]
	public class GameStyleSpecific
	{
		public GameStyle GameStyle;

		public string MoveForwardSound;
		public string MoveBackSound;
		public string ItemFallSound;
		public string ItemWipeSound;
		public string ComboSound;
		public string HyperEffectSound;
		public string VerticalEffectSound;
		public string HorizontalEffectSound;
		public string NineCellsEffectSound;
	}
}
