/*
 * A bounded stack built on LinkedList, with First as the top. Push adds at the front and trims
 * from the back, so once MaxSize is exceeded the oldest entries are dropped.
 */
using System;
using System.Collections.Generic;

namespace Launcher.Studio.ViewModels.Annotation
{
    public class UndoRedoStack<T> : LinkedList<T>
    {
        private int _MaxSize;
        public int MaxSize
        {
            get
            {
                return _MaxSize;
            }
            set
            {
                _MaxSize = value;
                if (_MaxSize <= 0)
                    throw new InvalidOperationException("MaxSize must be positive, non-zero");
                GuardSize();
            }
        }

        public UndoRedoStack(int maxSize)
        {
            MaxSize = maxSize;
        }

        public void Push(T instance)
        {
            base.AddFirst(instance);
            GuardSize();
        }

        /// <summary>
        /// With MaxSize 3 holding c, b, a, pushing d gives d, c, b, a, and then a is removed.
        /// Lowering MaxSize trims in the same way.
        /// </summary>
        private void GuardSize()
        {
            while (Count > _MaxSize)
            {
                RemoveLast();
            }
        }

        /// <summary>
        /// Requires a non-empty stack: when it is empty, First is null and reading its Value
        /// throws, unlike Peek, which returns default.
        /// </summary>
        public T Pop()
        {
            T firstVal = First.Value;
            RemoveFirst();
            return firstVal;
        }

        public T Peek()
        {
            if (First != null)
                return First.Value;
            else
                return default(T);
        }
    }

}
