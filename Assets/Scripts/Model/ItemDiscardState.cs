/*
 * Removes an item without consuming it. It frees the item's selection and grid slot at once, drops
 * the effect overlay, and moves the main view toward row GridHeight, one past the last row, fading
 * it out. The state adds itself to the grid's UpdateList, and Cleanup releases the view and
 * removes that entry once the view arrives.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
	public class ItemDiscardState : ItemConsumingState, IUpdateItem
	{
		private readonly Vector2 target;
		private float fullDistance;
		private LinkedListNode<IUpdateItem> node;

		public ItemDiscardState (ItemController controller) : base (controller)
		{
			target = GridModel.WorldPos (controller.X, Constants.GridHeight);
		}

		public override void PostInitialize ()
		{
			// Starts from wherever the view currently is, which may be mid-swap, rather than from
			// the cell position.
			controller.Position = controller.View.Transform.localPosition;
			fullDistance = Vector2.Distance (controller.View.Transform.localPosition, target);
			controller.Context.ResetSelection (controller.X, controller.Y);
			DetachItem ();
			if (controller.EffectView != null) {
				controller.EffectView.GameObject.SetActive (false);
				MainModel.Instance.EffectPool.Push (controller.EffectView);
				controller.EffectView = null;
			}
			node = controller.Grid.UpdateList.AddLast (this);
		}

		public override void Update (float deltaTime)
		{
			float distance = Vector2.Distance (controller.View.Transform.localPosition, target);
			// Alpha follows the share of the path covered: halfway gives 0.5, arrival gives 0.
			controller.View.MainSprite.color = Color.Lerp (Color.white, new Color (1f, 1f, 1f, 0f), 1f - distance / fullDistance);
			if (controller.MoveTo (deltaTime, target, Constants.ItemFallVelocity)) {
				Cleanup ();
			}
		}

		public void Cleanup ()
		{
			ReleaseView ();
			controller.Grid.UpdateList.Remove (node);
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
