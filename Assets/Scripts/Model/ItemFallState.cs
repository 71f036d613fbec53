/*
 * Drops an item into its assigned cell at fall speed without overlapping the nearest item further
 * down its column. On arrival it turns idle. It plays the fall sound only if no item in its row is
 * busy and its column is settled from row 0 on, so a whole batch of landings produces one sound
 * instead of one per item.
 */
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
	public class ItemFallState : ItemState
	{
		public ItemFallState (ItemController controller) : base (controller)
		{
		}

		public override void Initialize ()
		{
			controller.Grid.ItemBusy ();
		}

		public override void Destroy ()
		{
			controller.Grid.ItemReady ();
		}

		public override void PostInitialize ()
		{
			controller.Context.ResetSelection (controller.X, controller.Y);
		}

		public override void Update (float deltaTime)
		{
			GridModel grid = controller.Grid;
			ItemController below = null;
			// Nearest item in a later row of the same column; it stays null if there is none.
			for (int i = controller.Y + 1; i < Constants.GridHeight; i++) {
				below = grid [controller.X, i];
				if (below != null)
					break;
			}

			Vector2 destination = GridModel.WorldPos (controller.X, controller.Y);
			Vector2 progress = destination;
			if (below != null) {
				// The target stops ItemSize short of the item below but never goes beyond this
				// item's own cell. If this item is already on the far side of that limit, it waits
				// this frame.
				progress.y = Mathf.Max (below.Position.y + Constants.ItemSize, destination.y);
				if (controller.Position.y < progress.y) {
					return;
				}
			}

			// Both conditions are needed: reaching the limit set by the item below is not yet
			// reaching the cell.
			if (!controller.MoveTo (deltaTime, progress, Constants.ItemFallVelocity) || progress != destination)
				return;

			controller.SetState (new ItemIdleState (controller));

			if (IsRowFallReady (controller.Y) && IsColReadyBottom (controller.X)) {
				Sounds.PlaySound (controller.Context.GameStyle.ItemFallSound);
			}
		}

		private bool IsRowFallReady (int y)
		{
			for (int i = 0; i < Constants.GridWidth; i++) {
				ItemController item = controller.Grid [i, y];
				if (item == null) continue;
				if (item.IsBusy) return false;
			}

			return true;
		}

		/// <summary>
		/// Walks the column from row 0 and skips holes. Once an item has been seen, any later empty
		/// cell or any busy item means the column is not settled. For example, empty, item, empty
		/// returns false, while empty, empty, item returns true.
		/// </summary>
		private bool IsColReadyBottom (int x)
		{
			bool empty = true;
			GridModel grid = controller.Grid;
			for (int i = 0; i < Constants.GridHeight; i++) {
				if (grid.IsHole (x, i))
					continue;
				ItemController item = grid [x, i];
				if (item == null) {
					if (!empty)
						return false;
				} else {
					empty = false;
					if (item.IsBusy) return false;
				}
			}

			return true;
		}

		public override bool IsBusy
		{
			get { return true; }
		}

		public override bool IsSerializable
		{
			get { return true; }
		}
	}
}
