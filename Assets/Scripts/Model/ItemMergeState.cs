/*
 * Moves a matched item toward a merge target at merge speed while fading it, after counting it as
 * consumed with one coin. The grid slot is kept until MergeDelay has passed; DetachWithUpdates
 * then frees it and registers the state in UpdateList. Views are released and the list entry
 * removed only when both the move and the detach are done. Cleanup forces the same end state at
 * any point.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
	public class ItemMergeState : ItemConsumingState, IUpdateItem
	{
		private readonly Vector2 target;
		private float fullDistance;
		private LinkedListNode<IUpdateItem> node;
		private float delay;
		private bool detached;
		private bool moveFinished;

		public ItemMergeState (ItemController controller, Vector2 target) : base (controller)
		{
			this.target = target;

			// should wait until slot position switched!
			delay = Constants.MergeDelay;
		}

		public override void PostInitialize ()
		{
			controller.Position = controller.View.Transform.localPosition;
			fullDistance = Vector2.Distance (controller.View.Transform.localPosition, target);

			ConsumeItem (false, true, 1);
			controller.Context.ResetSelection (controller.X, controller.Y);
		}

		public override void Update (float deltaTime)
		{
			// The detach countdown and the movement run independently; either may finish first.
			if (!detached) {
				delay -= deltaTime;
				if (delay <= 0f) {
					DetachWithUpdates ();
				}
			}
			if (!moveFinished) {
				float distance = Vector2.Distance (controller.View.Transform.localPosition, target);
				controller.View.MainSprite.color = Color.Lerp (Color.white, new Color (1f, 1f, 1f, 0f), 1f - distance / fullDistance);
				moveFinished = controller.MoveTo (deltaTime, target, Constants.ItemMergeVelocity);
			}
			if (!moveFinished || !detached) {
				return;
			}

			ReleaseView ();
			// node is nulled after removal, so a later Cleanup or Update does not remove it twice.
			if (node != null) {
				controller.Grid.UpdateList.Remove (node);
				node = null;
			}
		}

		private void DetachWithUpdates ()
		{
			DetachItem ();
			node = controller.Grid.UpdateList.AddLast (this);
			detached = true;
		}

		public void Cleanup ()
		{
			// If the delay never ran out, detach here so the slot does not keep pointing at this
			// item.
			if (!detached) {
				DetachItem ();
			}

			ReleaseView ();
			if (node != null) {
				controller.Grid.UpdateList.Remove (node);
				node = null;
			}
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
