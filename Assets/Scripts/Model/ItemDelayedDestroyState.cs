/*
 * Counts down the given delay, then hands the item and its stored flags to
 * ItemDestroySelectionState; the magic effects use it to stagger removals. Time past zero is not
 * carried over.
 */
using UnityEngine;

namespace Assets.Scripts.Model
{
	public class ItemDelayedDestroyState : ItemConsumingState
	{
		private float delayTime;
		private readonly bool byMagic;
		private readonly bool currency;
		private readonly int coins;

		public ItemDelayedDestroyState (ItemController controller, float delayTime, bool byMagic, bool currency, int coins) : base (controller)
		{
			this.delayTime = delayTime;
			this.byMagic = byMagic;
			this.currency = currency;
			this.coins = coins;
		}

		public override void Update (float deltaTime)
		{
			delayTime -= deltaTime;
			if (delayTime <= 0f) {
				controller.SetState (new ItemDestroySelectionState (controller, byMagic, currency, coins));
			}
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
