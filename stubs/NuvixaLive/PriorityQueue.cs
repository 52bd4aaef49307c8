// Stand-in for Nuvixa.PriorityQueue: a queue whose Max() takes out the highest-priority item.
using System;
using System.Collections.Generic;

namespace Nuvixa
{
    public class PriorityQueue<T> where T : IComparable<T>
    {
        private readonly List<T> m_items;

        public PriorityQueue(int capacity)
        {
            m_items = new List<T>(capacity);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public void Add(T item)
        {
            m_items.Add(item);
        }

        // removes and returns the highest-priority item (the oldest of equals); the callers loop until Count is 0
        public T Max()
        {
            int best = 0;
            for (int i = 1; i < m_items.Count; i++)
            {
                if (m_items[i].CompareTo(m_items[best]) > 0)
                {
                    best = i;
                }
            }
            T item = m_items[best];
            m_items.RemoveAt(best);
            return item;
        }

        public void Clear()
        {
            m_items.Clear();
        }
    }
}
