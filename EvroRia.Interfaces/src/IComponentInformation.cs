/*
 * Contract for one group of entries keyed by a unique id. Each entry holds a name, a value and a
 * visibility flag, and UpdateValue changes an entry that Add created.
 */
using System.Collections.Generic;

namespace EvroRia.Interfaces
{
    public interface IComponentInformation
    {
        void Add(string uniqueId, string name, string value, bool visible);
        void UpdateValue(string uniqueId, string value, bool visible);

        IEnumerable<string> Identifiers { get; }
        string GetName(string uniqueId);
        string GetValue(string uniqueId);
        bool GetVisible(string uniqueId);
        IList<ICommand> Command { get; }
    }
}
