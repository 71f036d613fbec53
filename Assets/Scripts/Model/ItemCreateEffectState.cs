/*
 * Turns a matched item into an effect item. It clears the swap and match flags, assigns the effect
 * with a pooled overlay, and counts the conversion as a consumption worth one coin. On its first
 * Update it becomes idle, so the item stays on the grid.
 */
using GameModel;
using Assets.Scripts.Runtime;
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemCreateEffectState : ItemConsumingState
	{
		private readonly EffectType effectType;

		public ItemCreateEffectState (ItemController controller, EffectType effectType) : base (controller)
		{
			this.effectType = effectType;
		}

		public override void PostInitialize ()
		{
			controller.IsSwapped = false;
			controller.IsMatched = false;
			controller.Effect = effectType;
			controller.AttachEffectView (MainModel.Instance.EffectPool.Pop ());
			controller.EffectView.GameObject.SetActive (true);
			controller.EffectView.Transform.localPosition = controller.Position + ItemController.EffectPosition (effectType);
			ConsumeItem (false, true, 1);
		}

		public override void Update (float deltaTime)
		{
			controller.SetState (new ItemIdleState (controller));
		}

		public override bool IsSerializable
		{
			get { return true; }
		}
	}
}
