/*
 * Holds items in three lists, one per priority, and hands them out highest priority first and,
 * within a priority, in insertion order. Peek and Dequeue search the lists in the fixed High,
 * Normal, Low order and take the head of the first non-empty one. Both throw
 * InvalidOperationException when every list is empty. ChangePriority moves an item by removing it
 * and reinserting it at the front or back of the target list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenreRia.PresentationLayer.DataProviding.Threading
{
    internal sealed class PriorityQueue<T> : IEnumerable<T> where T : class 
    {
        #region Constatns and Fields

        /// <summary>
        /// Search order for Peek and Dequeue. Lists exist only for these three priorities, so any
        /// other Priority value makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly IEnumerable<Priority> _priorityOrder = new List<Priority> { Priority.High, Priority.Normal, Priority.Low };

        private readonly Dictionary<Priority, List<T>> _queues;

        #endregion 

        #region .ctor

        public PriorityQueue()
        {
            this._queues = new Dictionary<Priority, List<T>>();
            foreach (var priority in _priorityOrder)
            {
                this._queues[priority] = new List<T>();
            }
        }
        #endregion

        #region Public methods

        public void Enqueue(T item, Priority priority = Priority.Normal)
        {
            // Appends to the back, so items of equal priority leave in arrival order; duplicates
            // are accepted.
            this._queues[priority].Add(item);
        }

        public void ChangePriority(T item, Priority newPriority, bool placeLast = false)
        {
            // If the item is absent, Remove does nothing and the item is simply added, so this
            // also inserts new items at a chosen position.
            this.Remove(item);
            List<T> queue = this._queues[newPriority];
            if (placeLast)
            {
                queue.Add(item);
            }
            else
            {
                // Example: Normal holds [a, b]; ChangePriority(c, Normal) gives [c, a, b].
                queue.Insert(0, item);
            }
        }

        public T Peek()
        {
            List<T> queue = this.GetHighestNonemptyQueue();
            if (queue == null)
            {
                throw new InvalidOperationException(Resources.ErrorMessages.QueueEmptyMessage);
            }
            return queue[0];
        }

        public T Dequeue()
        {
            List<T> queue = this.GetHighestNonemptyQueue();
            if (queue == null)
            {
                throw new InvalidOperationException(Resources.ErrorMessages.QueueEmptyMessage);
            }
            T item = queue[0];
            // Removal by equality finds index 0 first, since that is where the item was taken
            // from.
            queue.Remove(item);
            return item;
        }

        public void Remove(T item)
        {
            if (item == null)
            {
                return;
            }

            // Only the first list containing the item is changed, and List.Remove drops only its
            // first occurrence, so other copies of a duplicated item stay.
            List<T> owningQueue = this._queues.Values.FirstOrDefault(queue => queue.Contains(item));
            if (owningQueue == null)
            {
                return;
            }
            owningQueue.Remove(item);
        }

        public bool IsEmpty()
        {
            return this._queues.Values.All(queue => queue.Count == 0);
        }
        #endregion
        
        #region Private utilities

        private List<T> GetHighestNonemptyQueue()
        {
            Priority? priority = this.GetHighestNonemptyQueuePriority();
            if (priority == null)
            {
                return null;
            }
            return this._queues[priority.Value];
        }

        private Priority? GetHighestNonemptyQueuePriority()
        {
            foreach (Priority priority in _priorityOrder)
            {
                if (this._queues[priority].Count != 0)
                {
                    return priority;
                }
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The lists are joined in the dictionary's enumeration order, which Dictionary does
            // not promise to be priority order; within each list, items appear in queue order.
            return this._queues.Values.SelectMany(queue => queue).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
    }
}
