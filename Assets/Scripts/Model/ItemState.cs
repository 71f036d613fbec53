/*
 * Abstract base for item states. It binds one ItemController and requires each state to report
 * whether it is busy and serializable.
 */
using Assets.Scripts.Common;

namespace Assets.Scripts.Model
{
	public abstract class ItemState : GenericState
	{
		protected readonly ItemController controller;

		protected ItemState (ItemController controller)
		{
			this.controller = controller;
		}

		public abstract bool IsBusy { get; }

		public abstract bool IsSerializable { get; }
	}
}
