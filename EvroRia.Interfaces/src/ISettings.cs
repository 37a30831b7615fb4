/*
 * Contract for typed settings read and written by name and group, raising SettingChanged with that
 * pair.
 */
using System;

namespace EvroRia.Interfaces
{
    public interface ISettings
    {
        T GetValue<T>(String name, String group, T defaultValue);
        void SetValue<T>(String name, String group, T value, bool encrypt) where T : new();

        event EventHandler<SettingChangedEventArgs> SettingChanged;
    }
}
