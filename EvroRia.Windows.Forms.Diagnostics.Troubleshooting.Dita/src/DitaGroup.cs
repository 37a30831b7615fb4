/*
 * Wraps one XML table-of-contents group element as a troubleshooting group, reading its id and
 * title attributes and making a task from each direct child Entry element.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using EvroRia.Interfaces;

namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Dita {
    internal sealed class DitaGroup : ITroubleshootingGroup {
        /// <summary>
        /// Only the element is null-checked; provider is passed unchanged to every task.
        /// </summary>
        public DitaGroup(XElement groupTocEntry, DitaProvider provider) {
            if (groupTocEntry == null) {
                throw new ArgumentNullException("groupTocEntry");
            }

            this.groupTocEntry = groupTocEntry;
            this.provider = provider;
        }

        public string Identifier { get { return groupTocEntry.Attribute("id").Value; } }
        public string Name { get { return groupTocEntry.Attribute("title").Value; } }
        public TroubleshootingTask GroupType { get { return TroubleshootingTask.Group; } }
        public bool HasTasks { get { return groupTocEntry.Elements("Entry").Any(); } }

        /// <summary>
        /// Each call builds a new read-only list, so later XML edits don't reach lists already
        /// returned; every task receives Group as its type.
        /// </summary>
        public IList<ITroubleshootingTask> GetTasks() {
            return groupTocEntry.Elements("Entry").Select(x => new DitaTask(x, GroupType, provider)).Cast<ITroubleshootingTask>().ToList().AsReadOnly();
        }

        private readonly DitaProvider provider;
        private readonly XElement groupTocEntry;
    }
}
