namespace Assets.Scripts.Runtime
{
    using Assets.Scripts.Common;

    using UnityEngine;

    /// <summary>
    /// A state of the board input; the controller feeds it the first touch of each frame.
    /// </summary>
    public abstract class InputState : GenericState
    {
        protected readonly InputController controller;

        protected InputState(InputController controller)
        {
            this.controller = controller;
        }

        public virtual void OnTouchDown(Vector2 pos)
        {
        }

        public virtual void OnTouchMove(Vector2 pos)
        {
        }

        public virtual void OnTouchUp(Vector2 pos)
        {
        }
    }
}
