/*
 * Routed event arguments: one carries a read-only boolean, the other a read-only integer input
 * plus a settable boolean result.
 */
using System.Windows;
using System.Windows.Controls;

namespace LiveResources
{
    public class BooleanEventArgs : RoutedEventArgs
    {
        public bool Value
        {
            get;
            private set;
        }
        public BooleanEventArgs(RoutedEvent routedEvent, bool value)
            : base(routedEvent)
        {
            Value = value;
        }
    }

    public class IntBooleanEventArgs : RoutedEventArgs
    {
        public int InputValue
        {
            get;
            private set;
        }
        /// <summary>
        /// Publicly settable, so a handler can write an answer that the code raising the event
        /// reads back from the same args object.
        /// </summary>
        public bool ReturnValue
        {
            get;
            set;
        }
        public IntBooleanEventArgs(RoutedEvent routedEvent, int inputValue)
            : base(routedEvent)
        {
            InputValue = inputValue;
        }
    }

}
