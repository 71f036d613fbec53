/*
 * Base for item states that take an item out of play: such states report busy and pair ItemBusy in
 * Initialize with ItemReady in Destroy. ConsumeItem records the collected group, can award coins
 * and mana, and for non-magic removals clears blocks, locks and spiders on the item's own cell.
 * The static helpers clear props on any cell and are used by the area effects. Subclasses call
 * DetachItem to free the grid slot and ReleaseView to return the pooled views.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
	public abstract class ItemConsumingState : ItemState
	{
		protected ItemConsumingState (ItemController controller) : base (controller)
		{
		}

		public override void Initialize ()
		{
			// Paired with ItemReady in Destroy; removing either unbalances the grid's busy count.
			controller.Grid.ItemBusy ();
		}

		public override void Destroy ()
		{
			controller.Grid.ItemReady ();
		}

		public override bool IsBusy
		{
			get { return true; }
		}

		/// <summary>
		/// Bookkeeping for one removed item. With byMagic set, the cell's props are not cleared
		/// here, because the magic effects in ItemDestroySelectionState call ConsumeByMagic on
		/// every cell they cover. ItemsConsumed is incremented in every case.
		/// </summary>
		protected void ConsumeItem (bool byMagic, bool currency, int coins)
		{
			var context = controller.Context;
			Dictionary<int, int> collected = context.Player.CurrentGame.CollectedItems;
			int count;
			// Per-group tally: the first removal of group 3 stores 3→1, each later one adds one.
			if (collected.TryGetValue (controller.GroupId, out count)) {
				collected [controller.GroupId] = count + 1;
			} else {
				collected.Add (controller.GroupId, 1);
			}

			if (currency) {
				UpdateCurrency (context, coins);
				UpdateMana (context, ManaType.Gray);
				// Currency adds two mana points: one gray point, plus one of the group's own
				// type. A gray-styled group therefore gets two gray points.
				UpdateMana (context, context.MapItemStyles [controller.GroupId].ManaType);
			}

			// Only logs a warning; it never changes state.
			SafetyChecks (byMagic);
			// Only a match clears locks; magic removals rely on ConsumeByMagic, which handles
			// skulls, blocks and spiders but not locks.
			if (!byMagic) {
				ConsumeByAny (context, controller.X, controller.Y);
				ConsumeByMatching (context, controller.X, controller.Y);
			}

			context.Player.CurrentGame.ItemsConsumed++;
		}

		private void UpdateCurrency (GameContext context, int coins)
		{
			context.Player.CurrentGame.Coins += coins;
			context.Player.Coins += coins;
			context.Player.CoinScore += coins;
		}

		/// <summary>
		/// Adds one point, capped at Constants.MapMana for that type. For example, with a cap of
		/// 10, a value of 9 becomes 10, sets justFilled and lights the power highlight; a value of
		/// 10 stays at 10 and does not light it again. The matching menu label is then refreshed,
		/// and a mana particle runs from just below to just above the item, shifted left for gray
		/// and right for red and blue. Other mana types are stored but show nothing.
		/// </summary>
		private void UpdateMana (GameContext context, ManaType manaType)
		{
			var gameMenu = MainModel.Instance.Menu.GameMenu;
			var data = context.Player.CurrentGame;
			int maxCount = Constants.MapMana [manaType];
			int previous = data.Mana [manaType];
			bool justFilled = previous < maxCount && previous + 1 >= maxCount;
			previous = Mathf.Min (previous + 1, maxCount);
			data.Mana [manaType] = previous;
			var from = controller.Position - new Vector2 (0f, 0.225f);
			var to = controller.Position + new Vector2 (0f, 0.225f);
			switch (manaType) {
			case ManaType.Gray:
				if (justFilled) gameMenu.HighlightPowerNineCells.SetActive (true);
				gameMenu.LabelManaNineCells.text = Common.StringPool.GetSimpleNumber (previous);
				MainModel.Instance.ManaGrayPool.SafeActivateForTransform (from + new Vector2 (-0.12f, 0f), to + new Vector2 (-0.12f, 0f), 0.5f);
				break;
			case ManaType.Red:
				if (justFilled) gameMenu.HighlightPowerHorizontal.SetActive (true);
				gameMenu.LabelManaHorizontal.text = Common.StringPool.GetSimpleNumber (previous);
				MainModel.Instance.ManaRedPool.SafeActivateForTransform (from + new Vector2 (0.12f, 0f), to + new Vector2 (0.12f, 0f), 0.5f);
				break;
			case ManaType.Blue:
				if (justFilled) gameMenu.HighlightPowerVertical.SetActive (true);
				gameMenu.LabelManaVertical.text = Common.StringPool.GetSimpleNumber (previous);
				MainModel.Instance.ManaBluePool.SafeActivateForTransform (from + new Vector2 (0.12f, 0f), to + new Vector2 (0.12f, 0f), 0.5f);
				break;
			}
		}

		public static void ConsumeByMagic (GameContext context, int x, int y)
		{
			// Cells are stored row-major: for a grid width W, cell (2,3) is at index 3W+2.
			int index = y * Constants.GridWidth + x;
			var prop = context.Grid.FrontProps [index];
			if (prop != null) {
				// Skulls on the front layer are cleared only by magic, never by a match.
				if (prop.PropType == PropType.Skull) {
					MainModel.Instance.MapPropPools [PropType.Skull].SafeActivate (MainModel.Instance.PlayField.transform.TransformPoint (GridModel.WorldPos (prop.X, prop.Y)), Color.white);
					Sounds.PlaySound ("Skull Wipe");
					prop.Cleanup ();
				}
			}

			ConsumeByAny (context, x, y);
		}

		/// <summary>
		/// Clears the block and sets off the spider on the cell. This happens for both matching
		/// and magic.
		/// </summary>
		private static void ConsumeByAny (GameContext context, int x, int y)
		{
			int index = y * Constants.GridWidth + x;
			var prop = context.Grid.BackProps [index];
			if (prop != null) {
				if (prop.PropType == PropType.Block) {
					MainModel.Instance.MapPropPools [PropType.Block].SafeActivate (MainModel.Instance.PlayField.transform.TransformPoint (GridModel.WorldPos (prop.X, prop.Y)), Color.white);
					Sounds.PlaySound ("Ice Wipe");
					prop.Cleanup ();
				}
			}

			// Spiders are told to explode rather than being cleaned up directly.
			var dynamicProp = context.Grid.DynamicProps [index];
			if (dynamicProp != null) {
				if (dynamicProp.PropType == PropType.Spider) {
					dynamicProp.Explode ();
				}
			}
		}

		private static void ConsumeByMatching (GameContext context, int x, int y)
		{
			int index = y * Constants.GridWidth + x;
			var prop = context.Grid.FrontProps [index];
			if (prop != null) {
				// Locks on the front layer are cleared only by matching removals.
				if (prop.PropType == PropType.Lock) {
					MainModel.Instance.MapPropPools [PropType.Lock].SafeActivate (MainModel.Instance.PlayField.transform.TransformPoint (GridModel.WorldPos (prop.X, prop.Y)), Color.white);
					Sounds.PlaySound ("Lock Wipe");
					prop.Cleanup ();
				}
			}
		}

		protected void DetachItem ()
		{
			GridModel grid = controller.Grid;
			int index = controller.Y * Constants.GridWidth + controller.X;
			// The slot may already hold another controller; in that case neither the slot nor the
			// busy count is touched.
			if (!object.ReferenceEquals (grid.Items [index], controller))
				return;
			grid.Items [index] = null;
			// This extra ItemReady is in addition to the one in Destroy.
			grid.ItemReady ();
		}

		/// <summary>
		/// Nulls each reference after pushing it back, so a second call does nothing.
		/// </summary>
		protected void ReleaseView ()
		{
			if (controller.View != null) {
				controller.View.GameObject.SetActive (false);
				MainModel.Instance.ItemPool.Push (controller.View);
				controller.View = null;
			}

			if (controller.EffectView != null) {
				controller.EffectView.GameObject.SetActive (false);
				MainModel.Instance.EffectPool.Push (controller.EffectView);
				controller.EffectView = null;
			}
		}

		/// <summary>
		/// For magic removals, a skull still on the cell means ConsumeByMagic did not run on this
		/// cell before the item was consumed.
		/// </summary>
		private void SafetyChecks (bool byMagic)
		{
			if (!byMagic) {
				return;
			}

			var prop = controller.Context.Grid.FrontProps [controller.Y * Constants.GridWidth + controller.X];
			if (prop != null) {
				if (prop.PropType == PropType.Skull) {
					Debug.LogWarning ("item has been destroyed by magic, but skull is not consumed");
				}
			}
		}
	}
}
