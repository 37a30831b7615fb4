/*
 * Event args for a list item that was replaced, carrying the old and new values. A non-generic
 * subclass fixes T to object so that handlers can use it without a type argument.
 */
using System;

namespace EvroRia.Interfaces
{
    public class ItemChangedEventArgs<T> : EventArgs
    {
        private T oldValue;
        private T newValue;

        public T OldValue
        {
            get
            {
                return this.oldValue;
            }
        }

        public T NewValue
        {
            get
            {
                return this.newValue;
            }
        }

        /// <summary>
        /// Both values must be non-null; passing null throws ArgumentNullException naming that
        /// argument. For a non-nullable value type T, such as int, the null checks can never fire.
        /// </summary>
        public ItemChangedEventArgs(T oldValue, T newValue)
        {
            if (oldValue == null)
            {
                throw new ArgumentNullException("oldValue", "value must not be null");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue", "value must not be null");
            }
            this.oldValue = oldValue;
            this.newValue = newValue;
        }
    }
    // base class to avoid having to indicate the T when using the event args generically
    public class ItemChangedEventArgs : ItemChangedEventArgs<Object>
    {
        public ItemChangedEventArgs(Object oldValue, Object newValue)
            : base(oldValue, newValue)
        { }
    }
}
