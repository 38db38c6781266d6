/*
 * Priority queue with a capacity that MaxSize reports and Resize changes, plus per-node ResetNode.
 */
using System.Collections.Generic;

namespace Priority_Queue
{
    interface IFixedSizePriorityQueue<TItem, in TPriority> : IPriorityQueue<TItem, TPriority>, IEnumerable<TItem>
    {
        void Resize(int maxNodes);

        int MaxSize { get; }

        void ResetNode(TItem node);
    }
}
