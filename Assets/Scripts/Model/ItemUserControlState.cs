/*
 * Two states for user dragging. ItemDragState holds a grid busy mark and reports busy.
 * ItemDragCompletedState still holds the mark but reports not busy, so a finished drag does not
 * block checks that test IsBusy.
 */
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemDragState : ItemState
	{
		public ItemDragState (ItemController controller) : base (controller)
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

		public override bool IsBusy
		{
			get { return true; }
		}

		public override bool IsSerializable
		{
			get { return true; }
		}
	}

	public class ItemDragCompletedState : ItemState
	{
		public ItemDragCompletedState (ItemController controller) : base (controller)
		{
		}

		public override void Initialize ()
		{
			controller.Grid.ItemBusy ();
		}

		public override void PostInitialize ()
		{
			// Syncs the model position with wherever the drag left the view, so later moves start
			// from there.
			controller.Position = controller.View.Transform.localPosition;
		}

		public override void Destroy ()
		{
			controller.Grid.ItemReady ();
		}

		public override bool IsBusy
		{
			get { return false; }
		}

		public override bool IsSerializable
		{
			get { return true; }
		}
	}
}
