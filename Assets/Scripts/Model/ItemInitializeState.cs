/*
 * First state of a newly spawned item. It marks the grid busy, places the item at row -1 and takes
 * views from the pools. It waits while the nearest item below still has a y beyond Top, then
 * counts down the first respawn delay before switching to ItemRespawnState with only the row sound
 * enabled.
 */
using UnityEngine;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model
{
	public class ItemInitializeState : ItemState
	{
		/// <summary>
		/// The y of row 0; an item below is still entering while its y is greater than this.
		/// </summary>
		private static readonly float Top = GridModel.WorldPos (0, 0).y;

		private float delay;

		public ItemInitializeState (ItemController controller) : base (controller)
		{
		}

		public override void Initialize ()
		{
			controller.Grid.ItemBusy ();
		}

		public override void PostInitialize ()
		{
			controller.Position = GridModel.WorldPos (controller.X, -1);
			delay = Constants.ItemFirstRespawnDelay;
			controller.AttachView (MainModel.Instance.ItemPool.Pop ());
			// The overlay is only attached here; ItemRespawnState activates it on arrival.
			if (controller.Effect != EffectType.None) {
				controller.AttachEffectView (MainModel.Instance.EffectPool.Pop ());
			}
		}

		public override void Destroy ()
		{
			controller.Grid.ItemReady ();
		}

		public override void Update (float deltaTime)
		{
			GridModel grid = controller.Grid;
			ItemController below = null;
			for (int i = controller.Y + 1; i < Constants.GridHeight; i++) {
				below = grid [controller.X, i];
				if (below != null)
					break;
			}
			// The countdown runs only in frames where the column below has cleared Top, so the
			// total wait can exceed ItemFirstRespawnDelay.
			if (below != null && below.Position.y > Top)
				return;
			
			delay -= deltaTime;
			if (delay <= 0f) {
				controller.SetState (new ItemRespawnState (controller, true, false));
			}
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
