/*
 * Resting state: it snaps the item's model position and view to its cell, restores full opacity,
 * and reports not busy and serializable.
 */
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemIdleState : ItemState
	{
		public ItemIdleState (ItemController controller) : base (controller)
		{
		}

		public override void PostInitialize ()
		{
			controller.Position = GridModel.WorldPos (controller.X, controller.Y);
			controller.View.Transform.localPosition = controller.Position;
			controller.View.MainSprite.color = Color.white;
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
