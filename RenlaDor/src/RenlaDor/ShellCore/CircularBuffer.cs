/*
 * Keeps the items in a fixed array, where head is the slot of the oldest item and Count the number
 * stored; logical index i maps to slot (head + i) mod Capacity. Enqueue and Dequeue work in place.
 * Insert, RemoveAt and a change of Capacity rebuild the ring from ToArray, which copies every item
 * and resets head to 0.
 */
using System;

namespace RenlaDor.ShellCore
{
    /// <summary>
    /// Ring of at most Capacity items. Enqueue on a full ring drops the oldest item and returns it;
    /// index 0 is always the oldest item.
    /// </summary>
    public class CircularBuffer<T> : ICircularBuffer<T>
    {
        private T[] items;
        /// <summary>
        /// Slot of the oldest item; it is advanced by Dequeue and by Enqueue on a full ring.
        /// </summary>
        private int head;

        public CircularBuffer(int capacity)
        {
            items = new T[capacity];
        }

        public int Count { get; private set; }

        /// <summary>
        /// Changing the capacity keeps the newest items that fit.
        /// </summary>
        public int Capacity
        {
            get { return items.Length; }
            set
            {
                var kept = ToArray();
                // Example: five items a to e set to capacity 3 gives skip 2 and keeps c, d and e.
                int skip = Math.Max(0, kept.Length - value);
                items = new T[value];
                head = 0;
                Count = 0;
                for (int i = skip; i < kept.Length; i++) Enqueue(kept[i]);
            }
        }

        public T Enqueue(T item)
        {
            T dropped = default(T);
            // On a full ring the oldest slot is overwritten and head moves on. Example: capacity 3
            // holding a, b, c with head 0; Enqueue(d) returns a, head becomes 1 and the order
            // reads b, c, d.
            if (Count == items.Length)
            {
                dropped = items[head];
                items[head] = item;
                head = (head + 1) % items.Length;
            }
            else
            {
                items[(head + Count) % items.Length] = item;
                Count++;
            }
            // default(T) when the ring was not full.
            return dropped;
        }

        public T Dequeue()
        {
            if (Count == 0) throw new InvalidOperationException("The buffer is empty.");
            T item = items[head];
            // The slot is cleared so the ring holds no reference to the removed item.
            items[head] = default(T);
            head = (head + 1) % items.Length;
            Count--;
            return item;
        }

        public void Clear()
        {
            // A new array drops every reference the old slots held.
            items = new T[items.Length];
            head = 0;
            Count = 0;
        }

        public T this[int index]
        {
            get { return items[Slot(index)]; }
            set { items[Slot(index)] = value; }
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
            {
                // The static object.Equals allows null items and otherwise calls T's Equals.
                if (Equals(this[i], item)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Inserts before index; on a full ring the oldest item is dropped to make room.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (index < 0 || index > Count) throw new ArgumentOutOfRangeException(nameof(index));
            var list = new System.Collections.Generic.List<T>(ToArray());
            list.Insert(index, item);
            // Example: a full capacity-3 ring a, b, c with Insert(1, x) becomes a, x, b, c and
            // then x, b, c. Insert(0, x) on a full ring drops x itself.
            if (list.Count > items.Length) list.RemoveAt(0);
            Clear();
            foreach (T kept in list) Enqueue(kept);
        }

        public void RemoveAt(int index)
        {
            // Called only for its range check, so a bad index throws before anything changes.
            Slot(index);
            var list = new System.Collections.Generic.List<T>(ToArray());
            list.RemoveAt(index);
            Clear();
            foreach (T kept in list) Enqueue(kept);
        }

        /// <summary>
        /// The items from oldest to newest.
        /// </summary>
        public T[] ToArray()
        {
            var result = new T[Count];
            for (int i = 0; i < Count; i++) result[i] = items[(head + i) % items.Length];
            return result;
        }

        private int Slot(int index)
        {
            // Bounded by Count rather than Capacity, so empty slots cannot be reached through the
            // indexer.
            if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
            return (head + index) % items.Length;
        }
    }
}
