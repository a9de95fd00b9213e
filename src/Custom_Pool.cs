/*
 * Two object pools share one design: a public collection of stored items plus two optional
 * callbacks. Pool<T> is backed by a stack, so the last item put is the first one got; PoolQueue<T>
 * is backed by a queue, so items come back in the order they were put. Put runs the put callback
 * on an item before storing it. Get removes an item, runs the get callback on it and returns it.
 * When the pool is empty, Get returns default(T) and runs no callback.
 */
namespace Briteto {
    using System.Collections.Generic;

    using System;

    /// Generic ObjectPool
    /// Stack
    public class Pool<T>
    {
        /// <summary>
        /// Either callback may be null, and a null callback is skipped.
        /// </summary>
        public Pool(Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            this.Items = new Stack<T>();
        }

        /// <summary>
        /// Items are pushed in enumeration order, so {a, b, c} come back from Get as c, then b,
        /// then a.
        /// </summary>
        public Pool(IEnumerable<T> items, Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            this.Items = new Stack<T>(items);
        }

        /// <summary>
        /// The capacity only presizes the stack, which still grows past it.
        /// </summary>
        public Pool(int capacity, Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            this.Items = new Stack<T>(capacity);
        }

        public Stack<T> Items { get; set; }

        public Action<T> GetCallback { get; set; }

        public Action<T> PutCallback { get; set; }

        public void Put(T item)
        {
            if (PutCallback != null)
            {
                PutCallback(item);
            }
            this.Items.Push(item);
        }

        public T Get()
        {
            if (this.Items.Count > 0)
            {
                var item = this.Items.Pop();
                if (GetCallback != null)
                {
                    GetCallback(item);
                }
                return item;
            }

            // An empty pool gives null for reference types and the zero value for value types,
            // which looks the same as a stored default item.
            return default(T);
            
        }
    }

    /// ObjectPool
    /// Queue
    public class PoolQueue<T>
    {
        public PoolQueue(Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            this.Items = new Queue<T>();
        }

        public PoolQueue(IEnumerable<T> items, Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            // The queue keeps enumeration order, so {a, b, c} come back as a, b, c.
            this.Items = new Queue<T>(items);
        }

        public PoolQueue(int capacity, Action<T> getCallback = null, Action<T> putCallback = null)
        {
            this.GetCallback = getCallback;
            this.PutCallback = putCallback;
            this.Items = new Queue<T>(capacity);
        }

        public Queue<T> Items { get; set; }

        public Action<T> GetCallback { get; set; }

        public Action<T> PutCallback { get; set; }

        public void Put(T item)
        {
            if (PutCallback != null)
            {
                PutCallback(item);
            }
            this.Items.Enqueue(item);
        }

        public T Get()
        {
            if (this.Items.Count > 0)
            {
                var item = this.Items.Dequeue();

                if (GetCallback != null)
                {
                    GetCallback(item);
                }
                return item;
            }

            return default(T);
        }
    }
}
