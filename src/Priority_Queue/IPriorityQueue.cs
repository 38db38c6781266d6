/*
 * Priority queue contract: enqueue with a priority, dequeue or peek at First, read Count, test
 * membership, remove nodes or change their priority; TPriority is contravariant.
 */
using System.Collections.Generic;

namespace Priority_Queue
{
    public interface IPriorityQueue<TItem, in TPriority> : IEnumerable<TItem>
    {
        void Enqueue(TItem node, TPriority priority);

        TItem Dequeue();

        void Clear();

        bool Contains(TItem node);

        void Remove(TItem node);

        void UpdatePriority(TItem node, TPriority priority);

        TItem First { get; }

        int Count { get; }

    }
}
