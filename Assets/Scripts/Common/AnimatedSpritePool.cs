using GameModel;
using UnityEngine;

namespace Assets.Scripts.Common {
    /// <summary>
    /// A SpritePool of animated sprites, keyed by the effect or prop it shows: SafeActivate plays
    /// the animation at a position, and the copy returns to the pool when the animation stops.
    /// </summary>
    public class AnimatedSpritePool : SpritePool {
        public string AnimationName;
        public EffectType EffectType;
        public PropType PropType;

        public void SafeActivate(Vector3 position, Color color) {
            if (this.pool.Count == 0) {
                Debug.LogWarning(this.name + ": no more sprites in the pool");
                return;
            }

            var model = this.pool.Pop();

            model.GameObject.SetActive(true);
            model.Transform.position = position;
            model.Color = color;
            model.Animator.Play(this.AnimationName);

            this.activeSprites.AddLast(model);
        }

        /// <summary>
        /// Returns every copy whose animation has stopped.
        /// </summary>
        private void Update() {
            if (this.activeSprites == null) {
                return;
            }

            var node = this.activeSprites.First;
            while (node != null) {
                var saveNode = node;
                node = node.Next;

                var model = saveNode.Value;
                if (model.Animator.Playing) {
                    continue;
                }

                model.GameObject.SetActive(false);
                this.pool.Push(model);
                this.activeSprites.Remove(saveNode);
            }
        }
    }
}
