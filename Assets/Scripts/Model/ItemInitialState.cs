/*
 * Placeholder state every controller starts in; it is neither busy nor serializable.
 */
namespace Assets.Scripts.Model
{
	public class ItemInitialState : ItemState
	{
		public ItemInitialState (ItemController controller) : base (controller)
		{
		}

		public override bool IsBusy
		{
			get { return false; }
		}

		public override bool IsSerializable
		{
			get { return false; }
		}
	}
}
