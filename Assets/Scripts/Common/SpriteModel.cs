/*
 * Wraps one pooled sprite object: the constructor finds its tk2d sprite and animator, Color tints
 * it, and Update advances its clock and, while Move is active, slides it from Move.Start to
 * Move.End.
 */
using UnityEngine;

namespace Assets.Scripts.Common {
    /// <summary>
    /// One pooled sprite instance: its object, its sprite and animator, how long it has lived and
    /// an optional straight move over its lifetime.
    /// </summary>
    public class SpriteModel {
        public readonly GameObject GameObject;
        public readonly Transform Transform;
        public readonly tk2dSprite Sprite;
        public readonly tk2dSpriteAnimator Animator;
        public readonly SpriteMove Move = new SpriteMove();
        public float LifeTime;
        public float TotalTime;

        public SpriteModel(GameObject gameObject, string spriteName) {
            this.GameObject = gameObject;
            this.Transform = gameObject.transform;
            // includeInactive true finds the components while the pooled object is still inactive;
            // either may be null, and the sprite name is set only when both a sprite and a name
            // exist.
            this.Sprite = gameObject.GetComponentInChildren<tk2dSprite>(true);
            this.Animator = gameObject.GetComponentInChildren<tk2dSpriteAnimator>(true);
            if (this.Sprite != null && !string.IsNullOrEmpty(spriteName)) {
                this.Sprite.SetSprite(spriteName);
            }
        }

        public Color Color {
            set {
                if (this.Sprite != null) {
                    this.Sprite.color = value;
                }
            }
        }

        public void Update(float deltaTime) {
            // TotalTime grows on every call; Move.TotalTime is only added to here, never reset.
            this.TotalTime += deltaTime;
            if (!this.Move.Active) {
                return;
            }

            this.Move.TotalTime += deltaTime;
            // A LifeTime of 0 or less jumps straight to End. With LifeTime 0.5, after 0.25 s t is
            // 0.5 and the sprite is halfway; once t reaches 1 the move stops.
            var t = this.Move.LifeTime > 0f ? this.Move.TotalTime / this.Move.LifeTime : 1f;
            this.Transform.position = Vector3.Lerp(this.Move.Start, this.Move.End, t);
            if (t >= 1f) {
                this.Move.Active = false;
            }
        }

        /// <summary>
        /// A move from Start to End over LifeTime seconds.
        /// </summary>
        public class SpriteMove {
            public bool Active;
            public float LifeTime;
            public float TotalTime;
            public Vector3 Start;
            public Vector3 End;
        }
    }
}
