/*
 * Brings a respawned item in from row -1. It shows the view fully transparent, waits while the
 * nearest item below is beyond Top, then falls toward its cell, staying ItemSize clear of the item
 * below. On arrival it shows any effect overlay, turns idle, and plays the fall sound at most
 * once.
 */
using UnityEngine;
using Assets.Scripts.Runtime;

namespace Assets.Scripts.Model
{
	public class ItemRespawnState : ItemState
	{
		private static readonly float Top = GridModel.WorldPos (0, 0).y;

		private readonly bool playRowSound;
		private readonly bool playColumnSound;

		public ItemRespawnState (ItemController controller, bool playRowSound, bool playColumnSound) : base (controller)
		{
			this.playRowSound = playRowSound;
			this.playColumnSound = playColumnSound;
		}

		public override void Initialize ()
		{
			controller.Grid.ItemBusy ();
		}

		public override void PostInitialize ()
		{
			controller.Position = GridModel.WorldPos (controller.X, -1);
			controller.View.GameObject.SetActive (true);
			controller.View.Transform.localPosition = controller.Position;
			controller.View.MainSprite.color = new Color (1f, 1f, 1f, 0f);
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

			Vector2 destination = GridModel.WorldPos (controller.X, controller.Y);
			Vector2 progress = destination;
			if (below != null) {
				// Unlike ItemFallState, it does not start while the item below is itself still
				// entering.
				if (below.Position.y > Top)
					return;
				progress.y = Mathf.Max (below.Position.y + Constants.ItemSize, destination.y);
				if (controller.Position.y < progress.y) {
					return;
				}
			}

			// Color.Lerp clamps t = (y - Top)/ItemSize to 0..1. At y = Top the view is opaque; one
			// ItemSize past Top, as at the row -1 start, it is fully transparent.
			controller.View.MainSprite.color = Color.Lerp (Color.white, new Color (1f, 1f, 1f, 0f), (controller.Position.y - Top) / Constants.ItemSize);

			// Both conditions are needed: reaching the limit set by the item below is not yet
			// reaching the cell.
			if (!controller.MoveTo (deltaTime, progress, Constants.ItemFallVelocity) || progress != destination)
				return;

			if (controller.EffectView != null) {
				controller.EffectView.GameObject.SetActive (true);
				controller.EffectView.Transform.localPosition = controller.Position + ItemController.EffectPosition (controller.Effect);
			}

			controller.SetState (new ItemIdleState (controller));

			var style = controller.Context.GameStyle;
			// The column check wins when both flags are set; the else ensures a single sound.
			if (playColumnSound && controller.Grid.IsColReady (controller.X)) {
				Sounds.PlaySound (style.ItemFallSound);
			} else if (playRowSound && controller.Grid.IsRowReady (controller.Y)) {
				Sounds.PlaySound (style.ItemFallSound);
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
