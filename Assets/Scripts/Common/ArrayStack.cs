using System;

namespace Assets.Scripts.Common {
    /// <summary>
    /// A stack over an array allocated up front, so pushing and popping pooled views allocates
    /// nothing; it doubles when pushed past its capacity.
    /// </summary>
    public class ArrayStack<T> {
        private T[] items;

        public ArrayStack(int capacity) {
            this.items = new T[Math.Max(capacity, 1)];
        }

        public int Count { get; private set; }

        public void Push(T item) {
            if (this.Count == this.items.Length) {
                Array.Resize(ref this.items, this.items.Length * 2);
            }

            this.items[this.Count++] = item;
        }

        /// <summary>
        /// Throws when the stack is empty.
        /// </summary>
        public T Pop() {
            if (this.Count == 0) {
                throw new InvalidOperationException("ArrayStack is empty");
            }

            var item = this.items[--this.Count];
            this.items[this.Count] = default(T);
            return item;
        }
    }
}
