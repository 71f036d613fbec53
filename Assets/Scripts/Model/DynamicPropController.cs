/*
 * Drives one prop at a fixed grid cell through a small state machine. The prop fades in when
 * created, idles, and reacts to Explode or Block by playing an animation. The controller borrows a
 * view from MainModel's dynamic prop pool, and Cleanup returns it. The respawn, explode and block
 * states link the controller into the grid's UpdateList and keep the node so it can be removed
 * later; idle stays out of the list. Exploding clears the cell in Grid.DynamicProps, fades out
 * after the animation and then cleans up. Blocking plays its animation and then returns to idle.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Runtime;
using GameModel;

namespace Assets.Scripts.Model {
    public class DynamicPropController : IUpdateItem {
        public readonly PropType PropType;
        public readonly GameContext Context;
        public DynamicPropView View;
        public readonly int X;
        public readonly int Y;

        /// <summary>
        /// Holds this controller's entry in UpdateList while it is linked and null otherwise. A
        /// state has to unlink before the next state links again, or the old entry is left in the
        /// list.
        /// </summary>
        private LinkedListNode<IUpdateItem> node;
        /// <summary>
        /// Null after Cleanup, which turns Update, Explode and Block into no-ops.
        /// </summary>
        internal State state;

        public DynamicPropController(int x, int y, PropType propType, GameContext context) {
            this.X = x;
            this.Y = y;
            this.PropType = propType;
            this.Context = context;

            this.View = MainModel.Instance.DynamicPropPool.Pop();
            this.View.GameObject.SetActive(true);
            // Places the view at the cell's world position plus the offset for this prop type.
            this.View.Transform.localPosition = GridModel.WorldPos(this.X, this.Y) + ItemController.PropPosition(this.PropType);

            // Set last because RespawnState's constructor reads View and Context, which are
            // assigned above.
            this.state = new RespawnState(this);
        }

        public void Update(float deltaTime) {
            if (state == null) {
                return;
            }
            state.Update(deltaTime);
        }

        /// <summary>
        /// Can be called more than once: View is set to null, so the view goes back to the pool
        /// only once.
        /// </summary>
        public void Cleanup() {
            if (this.View != null) {
                this.View.GameObject.SetActive(false);
                MainModel.Instance.DynamicPropPool.Push(this.View);
                this.View = null;
            }

            // The cell index is row-major (Y × 8 + X, so cell (3,2) is 19). The cell is cleared
            // only if it still holds this controller, so a newer prop at the same cell is left in
            // place.
            if (ReferenceEquals(this.Context.Grid.DynamicProps[this.Y * Constants.GridWidth + this.X], this)) {
                this.Context.Grid.DynamicProps[this.Y * Constants.GridWidth + this.X] = null;
            }

            UnlinkFromUpdates();

            this.state = null;
        }

        public void Explode() {
            if (state == null) {
                return;
            }
            state.Explode();
        }

        public void Block() {
            if (state == null) {
                return;
            }
            state.Block();
        }

        private void UnlinkFromUpdates() {
            if (this.node == null) {
                return;
            }
            this.Context.Grid.UpdateList.Remove(this.node);
            this.node = null;
        }

        internal abstract class State {
            protected readonly DynamicPropController controller;

            public abstract void Update(float deltaTime);
            public abstract void Explode();
            public abstract void Block();

            protected State(DynamicPropController controller) {
                this.controller = controller;
            }
        }

        /// <summary>
        /// Fades the prop in from zero alpha to its style color over PropRespawnTime.
        /// </summary>
        private class RespawnState : State {
            private readonly Color startColor;
            private readonly Color targetColor;
            private float respawnTime = Constants.PropRespawnTime;

            public RespawnState(DynamicPropController controller) : base(controller) {
                var style = controller.Context.MapPropStyles[controller.PropType];
                controller.View.SpriteAnimator.Play(style.AnimationIdle);
                controller.View.MainSprite.scale = new Vector3(style.Scale, style.Scale, style.Scale);
                this.startColor = style.Color;
                this.startColor.a = 0.0f;
                this.targetColor = style.Color;
                controller.View.MainSprite.color = this.startColor;
                // Links the controller into the update list so Update runs the fade each frame.
                controller.node = controller.Context.Grid.UpdateList.AddLast(controller);
            }

            public override void Update(float deltaTime) {
                this.respawnTime -= deltaTime;
                // The ratio falls from 1 to 0 as time runs out. With 0.25 of 0.5 left, alpha is
                // half the style's, and Lerp clamps a negative ratio to the target color.
                controller.View.MainSprite.color = Color.Lerp(this.targetColor, this.startColor, this.respawnTime / Constants.PropRespawnTime);

                if (this.respawnTime > 0.0f) {
                    return;
                }

                // Sets the exact target color because the last frame's ratio can go below zero.
                controller.View.MainSprite.color = this.targetColor;
                controller.UnlinkFromUpdates();
                controller.state = new IdleState(controller);
            }

            public override void Explode() {
                // Unlinks before the next state links again, and sets the color to full so that an
                // interrupted fade does not leave the prop partly transparent.
                controller.UnlinkFromUpdates();
                controller.View.MainSprite.color = this.targetColor;
                controller.state = new ExplodeState(controller);
            }

            public override void Block() {
                controller.UnlinkFromUpdates();
                controller.View.MainSprite.color = this.targetColor;
                controller.state = new BlockState(controller);
            }
        }

        /// <summary>
        /// Stays out of the update list, so its empty Update is never called through the list.
        /// </summary>
        private class IdleState : State {
            public IdleState(DynamicPropController controller) : base(controller) {
                var style = controller.Context.MapPropStyles[controller.PropType];
                controller.View.SpriteAnimator.Play(style.AnimationIdle);
                controller.View.MainSprite.color = style.Color;
            }

            public override void Update(float deltaTime) {
            }

            public override void Explode() {
                controller.state = new ExplodeState(controller);
            }

            public override void Block() {
                controller.state = new BlockState(controller);
            }
        }

        private class ExplodeState : State {
            private const float ExplodeDelay = 2f;
            private float explodeDelay;
            private readonly Color startColor;
            private readonly Color endColor;

            public ExplodeState(DynamicPropController controller) : base (controller) {
                var style = controller.Context.MapPropStyles[controller.PropType];
                controller.View.SpriteAnimator.Play(style.AnimationExplode);
                this.explodeDelay = ExplodeDelay;
                controller.node = controller.Context.Grid.UpdateList.AddLast(controller);
                // The cell is cleared right away, so it reads as empty while the animation and the
                // fade run.
                controller.Context.Grid.DynamicProps[controller.Y * Constants.GridWidth + controller.X] = null;
                this.startColor = controller.View.MainSprite.color;
                this.endColor = this.startColor;
                this.endColor.a = 0.0f;
                Sounds.PlaySound(style.SoundExplode);
            }

            public override void Update(float deltaTime) {
                // The fade starts only after the explode animation has stopped.
                if (controller.View.SpriteAnimator.Playing) {
                    return;
                }

                this.explodeDelay -= deltaTime;
                // Alpha falls from its current value to zero over 2 units of deltaTime, so with 1
                // left it is at half.
                controller.View.MainSprite.color = Color.Lerp(this.endColor, this.startColor, this.explodeDelay / ExplodeDelay);

                if (this.explodeDelay <= 0.0f) {
                    // Cleanup unlinks the controller, returns the view and sets state to null,
                    // which ends these calls.
                    controller.Cleanup();
                }
            }

            /// <summary>
            /// Once the prop is exploding, further Explode and Block calls are ignored.
            /// </summary>
            public override void Explode() {
            }

            public override void Block() {
            }
        }

        private class BlockState : State {
            public BlockState(DynamicPropController controller) : base(controller) {
                var style = controller.Context.MapPropStyles[controller.PropType];
                controller.View.SpriteAnimator.Play(style.AnimationBlock);
                controller.node = controller.Context.Grid.UpdateList.AddLast(controller);
                Sounds.PlaySound(style.SoundBlock);
            }

            public override void Update(float deltaTime) {
                if (controller.View.SpriteAnimator.Playing) {
                    return;
                }

                // When the block animation ends, the controller leaves the update list, and idle
                // replays the idle animation.
                controller.UnlinkFromUpdates();
                controller.state = new IdleState(controller);
            }

            public override void Explode() {
            }

            public override void Block() {
            }
        }
    }
}
