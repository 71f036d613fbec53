/*
 * Decides how a removed item leaves play. A plain item goes straight to ItemSimpleDestroyState. An
 * item carrying an effect fires that effect, which queues every non-busy item it covers for
 * delayed magic removal; the total is scored, and the item then re-enters through
 * ItemDelayedDestroyState with its effect cleared. Clearing the effect first makes that second
 * pass take the plain branch instead of firing again. The effect helpers are public and static so
 * they can be called without a selected item.
 */
using UnityEngine;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
	public class ItemDestroySelectionState : ItemConsumingState
	{
		private readonly bool byMagic;
		private readonly bool currency;
		private readonly int coins;

		public int DestroyedCount;

		public ItemDestroySelectionState (ItemController controller, bool byMagic, bool currency, int coins) : base (controller)
		{
			this.byMagic = byMagic;
			this.currency = currency;
			this.coins = coins;
		}

		public override void PostInitialize ()
		{
			DestroyedCount = 1; //current item counts too

			var effect = controller.Effect;
			switch (effect) {
			case EffectType.None:
				// Returns at once, so no score is added on the plain path.
				controller.SetState (new ItemSimpleDestroyState (controller, Constants.DestroyDelay, byMagic, currency, coins));
				return;
			case EffectType.NineCells:
				DestroyedCount += NineCellsMagicEffect (controller.Context, controller.X, controller.Y, currency, true);
				break;
			case EffectType.Horizontal:
				DestroyedCount += HorizontalMagicEffect (controller.Context, controller.Y, currency, true);
				break;
			case EffectType.Vertical:
				DestroyedCount += VerticalMagicEffect (controller.Context, controller.X, currency, true);
				break;
			case EffectType.BothLines:
				DestroyedCount += CrossMagicEffect (controller.Context, controller.X, controller.Y, currency);
				break;
			}

			controller.Effect = EffectType.None;
			// This is the coin amount for the item's own second pass: 10 for a cross, 5 for other
			// effects, paid only if currency is set.
			controller.SetState (new ItemDelayedDestroyState (controller, Constants.MagicDestroyDelay, byMagic, currency, effect == EffectType.BothLines ? 10 : 5));
			// DestroyedCount is this item plus each newly queued one. For example, a horizontal
			// line with seven non-busy neighbours scores 8.
			controller.Context.AddScore (GridModel.WorldPos (controller.X, controller.Y), DestroyedCount);
		}

		/// <summary>
		/// Runs both line effects, each with its own sound and animation. Items queued by the first
		/// line are already busy, so the crossing cell is not counted twice, although
		/// ConsumeByMagic runs on it twice.
		/// </summary>
		public static int CrossMagicEffect (GameContext context, int x, int y, bool currency)
		{
			return VerticalMagicEffect (context, x, currency, true) + HorizontalMagicEffect (context, y, currency, true);
		}

		/// <summary>
		/// Walks every row of column x. Each non-busy item is queued for a magic removal worth one
		/// coin, and every cell has its props cleared whether or not it holds an item. Returns the
		/// number of items queued.
		/// </summary>
		public static int VerticalMagicEffect (GameContext context, int x, bool currency, bool sound)
		{
			var position = GridModel.WorldPos (x, 0).x;

			GameObject playField = MainModel.Instance.PlayField;
			MainModel.Instance.MapMagicPools [EffectType.Vertical].SafeActivate (playField.transform.TransformPoint (new Vector3 (position, 0f)), Color.white);

			if (sound) {
				Sounds.PlaySound (context.GameStyle.VerticalEffectSound);
			}

			int counter = 0;
			for (int index = 0; index < Constants.GridHeight; index++) {
				var other = context.Grid [x, index];
				if (other != null && !other.IsBusy) {
					other.SetState (new ItemDelayedDestroyState (other, Constants.MagicDestroyDelay, true, currency, 1));
					counter++;
				}
				ConsumeByMagic (context, x, index);
			}

			return counter;
		}

		/// <summary>
		/// Same as VerticalMagicEffect, but along row y across every column.
		/// </summary>
		public static int HorizontalMagicEffect (GameContext context, int y, bool currency, bool sound)
		{
			var position = GridModel.WorldPos (0, y).y;

			GameObject playField = MainModel.Instance.PlayField;
			MainModel.Instance.MapMagicPools [EffectType.Horizontal].SafeActivate (playField.transform.TransformPoint (new Vector3 (0f, position)), Color.white);

			if (sound) {
				Sounds.PlaySound (context.GameStyle.HorizontalEffectSound);
			}

			int counter = 0;
			for (int index = 0; index < Constants.GridWidth; index++) {
				var other = context.Grid [index, y];
				if (other != null && !other.IsBusy) {
					other.SetState (new ItemDelayedDestroyState (other, Constants.MagicDestroyDelay, true, currency, 1));
					counter++;
				}
				ConsumeByMagic (context, index, y);
			}

			return counter;
		}

		/// <summary>
		/// Covers the 3x3 block around (x, y), with rows and columns clamped to 0..7. At corner
		/// (0,0) it visits four cells.
		/// </summary>
		public static int NineCellsMagicEffect (GameContext context, int x, int y, bool currency, bool sound)
		{
			GameObject playField = MainModel.Instance.PlayField;
			MainModel.Instance.MapMagicPools [EffectType.NineCells].SafeActivate (playField.transform.TransformPoint (GridModel.WorldPos (x, y)), Color.white);

			if (sound) {
				Sounds.PlaySound (context.GameStyle.NineCellsEffectSound);
			}

			int counter = 0;
			for (int i = Mathf.Max (0, y - 1); i <= Mathf.Min (y + 1, 7); i++) {
				for (int j = Mathf.Max (0, x - 1); j <= Mathf.Min (x + 1, 7); j++) {
					var other = context.Grid [j, i];
					if (other != null && !other.IsBusy) {
						other.SetState (new ItemDelayedDestroyState (other, Constants.MagicDestroyDelay, true, currency, 1));
						counter++;
					}
					ConsumeByMagic (context, j, i);
				}
			}

			return counter;
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
