/*
 * Stores property values in a dictionary keyed by name, under a lock. Set raises PropertyChanged
 * only when it actually changes the stored value, and raises it after the lock is released.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Ashita.Model
{
    /// <summary>
    /// Keeps property values by name and raises PropertyChanged when one of them changes.
    /// </summary>
    public class NotifiableModel : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(string name)
        {
            lock (m_Values)
            {
                object value;
                // An unset name yields default(T). For example, Get<bool> returns false before any
                // Set. A stored value of another type makes the cast throw.
                return m_Values.TryGetValue(name, out value) ? (T)value : default(T);
            }
        }

        protected void Set<T>(string name, T value)
        {
            lock (m_Values)
            {
                object old;
                // The first Set of a name always stores and raises, even when the value is null or
                // default.
                if (m_Values.TryGetValue(name, out old) && Equals(old, value))
                    return;
                m_Values[name] = value;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
