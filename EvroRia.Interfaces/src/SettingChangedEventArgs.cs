/*
 * Immutable event args that identify a changed setting by its name and group, the same pair
 * ISettings reads and writes by. The constructor stores either string as given, null included, and
 * the new value itself is not carried.
 */
using System;

namespace EvroRia.Interfaces
{
    public class SettingChangedEventArgs : EventArgs
    {
        private readonly String name;
        private readonly String group;
        
        public SettingChangedEventArgs(String name, String group)
        {
            this.name = name;
            this.group = group;
        }

        public String Name
        {
            get
            {
                return name;
            }
        }

        public String Group
        {
            get
            {
                return group;
            }
        }
    }
}
