/*
 * Plain removal. It immediately plays the wipe particle in the group's color with the wipe sound,
 * returns the views and clears the selection. Only once destroyDelay has run out does it run the
 * consumption bookkeeping and free the grid slot, so the item keeps its cell and stays busy until
 * then.
 */
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
	public class ItemSimpleDestroyState : ItemConsumingState
	{
		private readonly bool byMagic;
		private readonly bool currency;
		private readonly int coins;

		private float destroyDelay;

		public ItemSimpleDestroyState (ItemController controller, float destroyDelay, bool byMagic, bool currency, int coins) : base (controller)
		{
			this.destroyDelay = destroyDelay;
			this.byMagic = byMagic;
			this.currency = currency;
			this.coins = coins;
		}

		public override void PostInitialize ()
		{
			MainModel.Instance.ItemWipePool.SafeActivate (controller.View.Transform.position, controller.Context.MapItemStyles [controller.GroupId].Color);
			Sounds.PlaySound (controller.Context.GameStyle.ItemWipeSound);
			ReleaseView ();
			controller.Context.ResetSelection (controller.X, controller.Y);
		}

		public override void Update (float deltaTime)
		{
			destroyDelay -= deltaTime;
			if (destroyDelay > 0f)
				return;

			// Coins, mana and cell props update only when the delay ends, right before the slot is
			// freed.
			ConsumeItem (byMagic, currency, coins);
			DetachItem ();
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
