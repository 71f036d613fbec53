/*
 * Keeps a fixed set of hidden, pre-built sprite objects and lends them out for timed moves between
 * two points. Initialize has to run as a coroutine and reach the point where it creates the stack
 * and the active list before SafeActivateForTransform is called, because that method reads the
 * stack with no null check. Each activation pops a model from the stack and appends it to the
 * active linked list. Each frame, Update advances every active model and puts back any whose
 * elapsed time has reached its lifetime. RemoveAll puts back every active model at once, and Count
 * reports how many models are still free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Common {
    public class SpritePool : MonoBehaviour {
        public GameObject SpriteObject;
        public string SpriteName;
        public int InstanceCount;

        public bool IsReady { get; private set; }
        [NonSerialized] [HideInInspector] protected ArrayStack<SpriteModel> pool;
        [NonSerialized] [HideInInspector] protected LinkedList<SpriteModel> activeSprites;

        /// <summary>
        /// Waits one frame, then builds InstanceCount objects and yields after every fifth one.
        /// With 12 instances it yields after the 5th and 10th, so the work is spread over several
        /// frames and IsReady turns true only at the end.
        /// </summary>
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

        public void SafeActivateForTransform(Vector3 from, Vector3 to, float time) {
            // When the stack is empty the request is dropped with a warning; the pool never grows.
            if (this.pool.Count == 0) {
                Debug.LogWarning(this.name + ": no more sprites in the pool");
                return;
            }

            var model = this.pool.Pop();

            model.GameObject.SetActive(true);
            model.Transform.position = from;
            model.LifeTime = time;
            // TotalTime starts again at zero, and the model and its Move both get the same time as
            // their duration, so Update's lifetime test and the move use the same span.
            model.TotalTime = 0f;
            model.Move.Active = true;
            model.Move.LifeTime = time;
            model.Move.TotalTime = 0f;
            model.Move.Start = from;
            model.Move.End  = to;

            model.Color = Color.white;

            this.activeSprites.AddLast(model);
        }

        private void Update() {
            if (this.activeSprites == null) {
                return;
            }

            var node = this.activeSprites.First;
            var deltaTime = Time.deltaTime;

            while (node != null) {
                // The next node is read before the current one can be removed, so removing it does
                // not break the walk.
                var saveNode = node;
                node = node.Next;

                var model = saveNode.Value;

                model.Update(deltaTime);

                // A model stays active until TotalTime reaches LifeTime; after that it is hidden,
                // pushed back and unlinked.
                if (model.TotalTime < model.LifeTime) {
                    continue;
                }

                model.GameObject.SetActive(false);
                this.pool.Push(model);
                this.activeSprites.Remove(saveNode);
            }
        }

        /// <summary>
        /// Walks the list the same way Update does, but with no time check, so every active sprite
        /// goes back to the pool.
        /// </summary>
        public void RemoveAll() {
            var node = this.activeSprites.First;

            while (node != null) {
                var saveNode = node;
                node = node.Next;

                var model = saveNode.Value;

                model.GameObject.SetActive(false);
                this.pool.Push(model);
                this.activeSprites.Remove(saveNode);
            }
        }

        public int Count {
            get { return this.pool.Count; }
        }
    }
}
