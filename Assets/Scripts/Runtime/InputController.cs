/*
 * Holds one InputState and, each frame, passes it the first touch according to its phase before
 * calling its Update. With no state set, a frame does nothing.
 */
namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;

    using UnityEngine;

    /// <summary>
    /// Keeps the board's input state and feeds it the first touch of each frame.
    /// </summary>
    public class InputController
    {
        private InputState state;

        public void SetInputState(InputState newState)
        {
            GenericState.SwitchState(ref this.state, newState);
        }

        public void Update(float deltaTime)
        {
            if (this.state == null)
            {
                return;
            }

            if (Input.touchCount > 0)
            {
                var touch = Input.GetTouch(0);
                // Ended, Canceled and any other phase fall to the default branch and count as a
                // release.
                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        this.state.OnTouchDown(touch.position);
                        break;
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        this.state.OnTouchMove(touch.position);
                        break;
                    default:
                        this.state.OnTouchUp(touch.position);
                        break;
                }
            }

            // Runs even on frames with no touch. If a touch handler switched states, the field is
            // read again, so the new state gets this update.
            this.state.Update(deltaTime);
        }
    }
}
