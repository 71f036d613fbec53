/*
 * BeginSwap clears the hint and the selection, gives each of the two gems a swap state aimed at
 * the other's cell, and links the two states as partners. Each state moves only its own gem. The
 * leader acts only once both gems have arrived. It then exchanges the gems in the grid and checks
 * both cells for lines. A refused swap is exchanged back and both states are sent home, and a
 * second joint arrival idles both gems. While either state lives, its gem reports busy and the
 * grid has been told an item is busy.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Model
{
	/// <summary>
	/// Two gems trading cells. When both arrive the swap is kept if it makes a line or moves a
	/// HyperColor gem, and costs one swap; otherwise both go back for free.
	/// </summary>
	public class ItemSwapState : ItemState
	{
		private readonly ItemController other;
		/// <summary>
		/// True only for the first gem given to BeginSwap, so the swap is resolved once rather than
		/// by both states.
		/// </summary>
		private readonly bool leader;
		/// <summary>
		/// Set after both states are built, because each needs a reference to the other.
		/// </summary>
		private ItemSwapState partner;
		private Vector2 target;
		private bool arrived;
		private bool returning;

		private ItemSwapState (ItemController controller, ItemController other, bool leader) : base (controller)
		{
			this.other = other;
			this.leader = leader;
			// Taken from the other gem's coordinates before any exchange, so each gem heads for
			// the cell the other started in.
			target = GridModel.WorldPos (other.X, other.Y);
		}

		public static void BeginSwap (ItemController a, ItemController b)
		{
			var context = a.Context;
			context.ResetHint ();
			context.Selection = Point.Invalid;
			MainModel.Instance.Selection.gameObject.SetActive (false);

			var first = new ItemSwapState (a, b, true);
			var second = new ItemSwapState (b, a, false);
			first.partner = second;
			second.partner = first;
			a.SetState (first);
			b.SetState (second);
		}

		public override void Initialize ()
		{
			// Paired with ItemReady in Destroy, so the grid's busy count rises and falls once per
			// swap state.
			controller.Grid.ItemBusy ();
		}

		public override void Destroy ()
		{
			controller.Grid.ItemReady ();
		}

		public override void PostInitialize ()
		{
			// Starts from where the view is drawn, so the move continues smoothly from the gem's
			// current spot.
			controller.Position = controller.View.Transform.localPosition;
		}

		public override void Update (float deltaTime)
		{
			// Latches true once MoveTo reports the target reached; Return clears it for the trip
			// back.
			if (!arrived)
				arrived = controller.MoveTo (deltaTime, target, Constants.ItemMoveVelocity);
			// The follower only moves. The leader waits until both gems are in place.
			if (!leader || !arrived || !partner.arrived)
				return;
			// A second joint arrival after Return means the refused swap is finished: both gems
			// idle and no swap is charged.
			if (returning) {
				controller.SetState (new ItemIdleState (controller));
				other.SetState (new ItemIdleState (other));
				return;
			}

			// The exchange comes first so that Groups sees the board as it would be after the
			// swap.
			Exchange (controller, other);
			var context = controller.Context;
			var hyper = controller.Effect == EffectType.HyperColor ? controller : other.Effect == EffectType.HyperColor ? other : null;
			var groups = controller.Grid.Groups ();
			if (hyper == null && !GridModel.HasLineAt (groups, controller.X, controller.Y) && !GridModel.HasLineAt (groups, other.X, other.Y)) {
				// The second exchange restores the grid before Return, so each gem's X and Y point
				// back to its own starting cell.
				Exchange (controller, other);
				Sounds.PlaySound (context.GameStyle.MoveBackSound);
				Return (this);
				Return (partner);
				return;
			}

			controller.IsSwapped = true;
			other.IsSwapped = true;
			context.Player.CurrentGame.SwapLimit--;
			Sounds.PlaySound (context.GameStyle.MoveForwardSound);
			controller.SetState (new ItemIdleState (controller));
			other.SetState (new ItemIdleState (other));
			// The gems were set idle first, leaving this busy state, so HyperEffect's skip of busy
			// items does not pass over them.
			if (hyper != null)
				HyperEffect (context, hyper, hyper == controller ? other : controller);
			controller.Grid.WorldVersion++;
		}

		private static void Return (ItemSwapState state)
		{
			state.returning = true;
			state.arrived = false;
			// Uses the gem's restored coordinates, which are its starting cell after the second
			// Exchange.
			state.target = GridModel.WorldPos (state.controller.X, state.controller.Y);
		}

		/// <summary>
		/// Swaps the coordinates, then writes each gem into the grid at its new cell, so the two
		/// grid slots hold each other's gem.
		/// </summary>
		private static void Exchange (ItemController a, ItemController b)
		{
			var grid = a.Grid;
			int x = a.X;
			int y = a.Y;
			a.X = b.X;
			a.Y = b.Y;
			b.X = x;
			b.Y = y;
			grid [a.X, a.Y] = a;
			grid [b.X, b.Y] = b;
		}

		/// <summary>
		/// Destroys by magic every gem of the swapped gem's group, and the HyperColor gem itself.
		/// </summary>
		private static void HyperEffect (GameContext context, ItemController hyper, ItemController swapped)
		{
			Sounds.PlaySound (context.GameStyle.HyperEffectSound);
			hyper.Effect = EffectType.None;
			int count = 0;
			foreach (var item in context.Grid.Items) {
				// Takes every idle gem of the swapped gem's group, the swapped gem included, plus
				// the HyperColor gem whatever its group. For example, three idle group gems plus
				// the HyperColor gem give a count of 4, scored at the HyperColor gem's cell.
				if (item == null || item.IsBusy || (item != hyper && item.GroupId != swapped.GroupId))
					continue;
				item.SetState (new ItemDelayedDestroyState (item, Constants.MagicDestroyDelay, true, true, 1));
				ItemConsumingState.ConsumeByMagic (context, item.X, item.Y);
				count++;
			}
			context.AddScore (GridModel.WorldPos (hyper.X, hyper.Y), count);
		}

		public override bool IsBusy
		{
			// Busy for as long as the swap runs, so touches and magic effects leave both gems
			// alone.
			get { return true; }
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
