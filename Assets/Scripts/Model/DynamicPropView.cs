using UnityEngine;

namespace Assets.Scripts.Model {
    public class DynamicPropView {
        public readonly GameObject GameObject;
        public readonly Transform Transform;
        public readonly tk2dSprite MainSprite;
        public readonly tk2dSpriteAnimator SpriteAnimator;

        public DynamicPropView(GameObject gameObject) {
            this.GameObject = gameObject;
            this.Transform = gameObject.transform;
            // Looks on the object, then active children, then inactive children; the last step
            // throws when there is no sprite at all. The engine's missing component is not null to
            // ??, so the object's own result is tested as a bool.
            var mainSprite = gameObject.GetComponent<tk2dSprite>();
            this.MainSprite = mainSprite ? mainSprite : gameObject.GetComponentInChildren<tk2dSprite>() ?? gameObject.GetComponentsInChildren<tk2dSprite>(true)[0];
            var spriteAnimator = gameObject.GetComponent<tk2dSpriteAnimator>();
            this.SpriteAnimator = spriteAnimator ? spriteAnimator : gameObject.GetComponentInChildren<tk2dSpriteAnimator>() ?? gameObject.GetComponentsInChildren<tk2dSpriteAnimator>(true)[0];
        }
    }
}
