/*
 * Serves as the base for per-statement property classes. It holds the statement's XmlNode and the
 * Parser, and offers XPath helpers that always query relative to that node. Derived classes call
 * the protected constructor, can record required ECU names with AddRequiredEcu, and are expected
 * to override ExecutionMode.
 */
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;


namespace EvroRia.Adr
{
    internal class StatementProperties
    {
        XmlNode node;
        /// <summary>
        /// Used as a set: the keys are ECU names and every value is null.
        /// </summary>
        Dictionary<string, object> setOfEcusRequired;
        Parser parser;

        protected StatementProperties(Parser parser, XmlNode node)
        {
            this.parser = parser;
            this.node = node;
        }

        public XmlNode Node
        {
            get { return node; }
        }
        
        public enum TimeMode {
            NotCalculated,
            Automatic,
            Manual
        }

        public virtual TimeMode ExecutionMode
        {
            get 
            {
                // The assert fires only in debug builds; release builds return NotCalculated.
                Debug.Assert(false,
                    "Expecting this method to be overridden. Program Error!");
                return TimeMode.NotCalculated;
            }
        }

        #region Ecus

        public IEnumerable<string> EcusRequired
        {
            get
            {
                // The set is created only by AddRequiredEcu, so this returns null rather than an
                // empty sequence when no ECU was added.
                if (setOfEcusRequired != null)
                {
                    return this.setOfEcusRequired.Keys;
                }
                return null;
            }
        }

        protected void AddRequiredEcu(string ecu)
        {
            if (this.setOfEcusRequired == null)
            {
                this.setOfEcusRequired = new Dictionary<string, object>();
            }
            // Indexer assignment tolerates duplicates where Add would throw: adding "A" twice
            // leaves one key. A null ecu throws ArgumentNullException.
            this.setOfEcusRequired[ecu] = null;
        }
        #endregion

        protected Parser Parser
        {
            get { return this.parser; }
        }

        internal XPathNodeIterator Select(string selectQuery)
        {
            return this.parser.Select(this.node, selectQuery);
        }

        protected XmlNode SelectOptionalNode(string selectQuery)
        {
            return this.parser.SelectOptionalNode(this.node, selectQuery);
        }

        protected XmlNode SelectNode(string selectQuery)
        {
            return this.parser.SelectNode(this.node, selectQuery);
        }

        protected string SelectOptionalText(string nodeName)
        {
            XmlNode foundNode = this.SelectOptionalNode(nodeName);
            if (foundNode != null)
            {
                return foundNode.InnerText;
            }
            // A missing node and an empty element both give an empty string, so callers cannot
            // tell them apart.
            return string.Empty;
        }
    }
}
