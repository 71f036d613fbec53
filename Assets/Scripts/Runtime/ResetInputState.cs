/*
 * Keeps input inactive until no touches remain on screen, then moves the controller to
 * IdleInputState for the same context.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Model;

namespace Assets.Scripts.Runtime
{
	public class ResetInputState : InputState
	{
		private readonly GameContext context;

		public ResetInputState(InputController controller, GameContext context) : base(controller)
		{
			this.context = context;
		}

		public override void Update(float deltaTime)
		{
			if (UnityEngine.Input.touchCount == 0)
				controller.SetInputState(new IdleInputState(controller, context));
		}
	}
}
