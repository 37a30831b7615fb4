/*
 * Contract for a set of IComponentInformation groups, each added under a unique id and a display
 * name and fetched back by its identifier.
 */
using System.Collections.Generic;

namespace EvroRia.Interfaces
{
    public interface IComponentInformationGroups
    {
        void Add(string uniqueId, string name, IComponentInformation group);
        IEnumerable<string> GroupIdentifiers { get; }
        IComponentInformation GetGroupInformation(string identifier);
        string GetGroupName(string name);
    }
}
