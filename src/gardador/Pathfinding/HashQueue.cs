using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace gardador.Pathfinding
{
    /// <summary>
    /// A FIFO queue capable of storing unique objects. 
    /// <typeparam name="T">The return type.</typeparam>
    /// </summary>
    internal class HashQueue<T> where T : new()
    {
        /// <summary>
        /// Set containing unique objects.
        /// </summary>
        private HashSet<T> set;
        /// <summary>
        /// Data container.
        /// </summary>
        private Queue<T> data;

        public bool locked { get; set; }
        

        /// <summary>
        /// Create a new <see cref="HashQueue{T}"/>
        /// </summary>
        public HashQueue()
        {
            this.set = new HashSet<T>();
            this.data = new Queue<T>();
        }

        /// <summary>
        /// Enqueue an object <see cref="T"/> to the <see cref="data"/>. Objects are stored in a HashSet, so an object
        /// already in the queue is not added again.
        /// </summary>
        /// <param name="obj">Object to append to the queue</param>
        public void Enqueue(T obj)
        {
            if (obj == null) return;
            if (set == null) set = new HashSet<T>();
            if (data == null) data = new Queue<T>();

            // Add returns false when an equal item is already queued, so duplicates are dropped.
            // Equality follows T's Equals and GetHashCode.
            if (set.Add(obj))
            {
                data.Enqueue(obj);
            }
        }

        /// <summary>
        /// Dequeue an object <see cref="T"/> from the front of <see cref="data"/>. This is a FIFO operator. 
        /// </summary>
        public T Dequeue()
        {
            if (set == null) return new T();
            // Queue.Dequeue throws InvalidOperationException on an empty queue, so check Count
            // first.
            if (data == null || data.Count == 0) return new T();
            var obj = data.Dequeue();
            // Removing the item from the set lets it be enqueued again once it has left the queue.
            set.Remove(obj);

            return obj;
        }

        public int Count { get { return data.Count; } }
    }
}
