/*
 * Interfaces for the help content model, which the browser and viewer use to walk a document. An
 * IDocument holds chapters, a chapter holds topics, and an IGroup is a chapter that also holds
 * troubleshooting tasks. All of these are ITopic, so any of them can be shown as a page. Topics
 * lead back to their document and parent, which is how navigation checks membership and finds tree
 * nodes.
 */
namespace EvroRia.Windows.Forms.Diagnostics.Troubleshooting.Standard
{
    using System.Collections.Generic;
    using EvroRia.Help;
    using EvroRia.Common;
    using EvroRia.Interfaces;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Marker interface")]
    internal interface IChapter : ITopic
    {
        /// <summary>
        /// Lets a caller tell whether a chapter can be expanded without loading its topics.
        /// </summary>
        bool HasTopics { get; }

        /// <summary>
        /// The browser calls this only when the chapter node is first expanded.
        /// </summary>
        IList<ITopic> GetTopics();
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Marker interface")]
    internal interface IDocument : ITopic
    {
        IList<string> SupportedEquipment { get; }

        IList<string> SupportedDevices { get; }

        bool HasChapters { get; }

        IList<IChapter> GetChapters();

        /// <summary>
        /// Takes several equipment types, while GetGroups takes one.
        /// </summary>
        bool HasGroups(TroubleshootingTask taskType, IEnumerable<EquipmentType> equipmentTypes);

        IList<IGroup> GetGroups(TroubleshootingTask taskType, EquipmentType equipmentType);

        ITask GetFaultCodeTask(SapiLayer1.FaultCode faultCode);

        bool HasFaultCodeTask(SapiLayer1.FaultCode faultCode);

        /// <summary>
        /// Resolves a link target id within this document to a topic.
        /// </summary>
        ITopic GetTopicFromId(string id);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Marker interface")]
    internal interface IGroup : IChapter
    {
        TroubleshootingTask GroupType { get; }

        bool HasTasks { get; }

        string GroupIdentifier { get; }

        IList<ITask> GetTasks();
    }

    internal interface ILibrary
    {
        IDocument GetDocumentFromId(string documentID);
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Marker interface")]
    internal interface ITask : ITopic
    {
        TroubleshootingTask Task { get; }

        string TaskIdentifier { get; }
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Marker interface")]
    internal interface ITopic : IHtmlPage, IProvideHtml
    {
        string Name { get; }
        /// <summary>
        /// Text used for tree nodes and history menu entries.
        /// </summary>
        string Section { get; }

        IDocument Document { get; }

        /// <summary>
        /// The browser expands the parent's node when a topic has no node of its own yet.
        /// </summary>
        ITopic Parent { get; }
    }
}
