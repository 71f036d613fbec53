using System;
using System.Collections;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Common {
    /// <summary>
    /// Like SpritePool, a set of pre-instantiated copies of an animated sprite, keyed by the effect
    /// or prop it shows; SafeActivate plays the animation at a position and the copy returns to the
    /// pool when the animation stops.
    /// </summary>
    public class AnimatedSpritePool : MonoBehaviour {
        public GameObject SpriteObject;
        public string SpriteName;
        public string AnimationName;
        public int InstanceCount;
        public EffectType EffectType;
        public PropType PropType;

        public bool IsReady { get; private set; }
        [NonSerialized] [HideInInspector] private ArrayStack<SpriteModel> pool;
        [NonSerialized] [HideInInspector] private LinkedList<SpriteModel> activeSprites;

        public IEnumerator Initialize() {
            yield return null;

            this.pool = new ArrayStack<SpriteModel>(this.InstanceCount);
            this.activeSprites = new LinkedList<SpriteModel>();

            for (var i = 0; i < this.InstanceCount; ++i) {
                var go = (GameObject)Instantiate(this.SpriteObject);

                go.SetActive(false);
                go.hideFlags = HideFlags.HideInHierarchy;
                this.pool.Push(new SpriteModel(go, this.SpriteName));
                if ((i + 1) % 5 == 0) {
                    yield return null;
                }
            }

            this.IsReady = true;
        }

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
