/*
 * Reads and writes a chart's qualifier selection as an XML document of class "chartselection",
 * built on DrumrollXmlDocument. Deserialize loads a file through the private path constructor,
 * checks the document class and schema version, then walks every Qualifiers/Qualifier node and
 * adds each qualifier whose type the target collection allows. For version 4 files it also
 * restores each qualifier's name/value properties. Serialize builds the same structure from a
 * collection and saves it under CurrentVersion, so its output always carries properties. Problems
 * are passed to ReportError, and the document's LoadErrors list is handed back to the caller of
 * Deserialize.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using EvroRia.Collections;
using EvroRia.Common;
#endregion

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public sealed class ChartSelectionDocument : DrumrollXmlDocument
    {
        #region Inner Data

        /// <summary>
        /// Schema versions as stored in the document; their numeric order matters because
        /// properties are only read when SchemaVersion is greater than Drumroll1_0b3, which among
        /// the known versions means only Drumroll1_707.
        /// </summary>
        private const int Drumroll1_0 = 1;
        private const int Drumroll1_0b2 = 2;
        private const int Drumroll1_0b3 = 3;
        private const int Drumroll1_707 = 4;
        /// <summary>
        /// Used by the writing constructor, so every file Serialize produces is version 4 and its
        /// Properties elements are read back by Deserialize.
        /// </summary>
        private const int CurrentVersion = Drumroll1_707;
        private const string SupportedDocumentClass = "chartselection";

        #endregion Inner Data

        #region ( Construction )

        /// <summary>
        /// Creates an empty document of the supported class at the current version, used only by
        /// Serialize.
        /// </summary>
        private ChartSelectionDocument( )
            : base( SupportedDocumentClass, CurrentVersion, true )
        {
        }

        /// <summary>
        /// Loading constructor used by Deserialize; the class and version checks happen afterwards
        /// in Deserialize, not here.
        /// </summary>
        private ChartSelectionDocument( string path )
        {
            Load( path );
        }

        /// <summary>
        /// Used to retrieve the schema for the version specified
        /// </summary>
        protected override XmlSchema GetSchema( string name )
        {
            XmlSchema schema = null;
            try
            {
                // The resource name is this namespace followed by a dot and the requested schema
                // name; when no embedded resource has that name the stream is null and null is
                // returned.
                Stream stream = this.GetType( ).Assembly.GetManifestResourceStream( string.Format(
                    CultureInfo.InvariantCulture,
                    "EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.{0}", name ) );
                if ( stream != null )
                {
                    // Problems found while compiling the schema go to ShowCompileError, which
                    // routes them to ReportError instead of throwing.
                    schema = XmlSchema.Read( stream, ShowCompileError );
                }
            }
            catch ( XmlSchemaException e )
            {
                // A schema that cannot be read is reported rather than thrown, and the method
                // still returns null.
                ReportError( e );
            }
            return schema;
        }

        private void ShowCompileError( object sender, ValidationEventArgs e )
        {
            ReportError( e.Exception );
        }

        #endregion ( Construction )

        #region Internal Interface

        /// <summary>
        /// Adds to selection without clearing it first. Ecu and Name are read without a null check,
        /// so each qualifier is expected to contain both. A qualifier whose type the collection
        /// does not allow is skipped, or aborts the whole load with InvalidOperationException when
        /// throwOnUnsupportedQualifiers is true; qualifiers added before that point stay in the
        /// collection.
        /// </summary>
        internal static void Deserialize( string path, QualifierCollection selection, bool throwOnUnsupportedQualifiers,
                                          out ArrayList loadErrors )
        {
            ChartSelectionDocument doc = new ChartSelectionDocument( path );
            // On a wrong class nothing is added, but loadErrors is still assigned at the end.
            if ( doc.DocumentClass != SupportedDocumentClass )
            {
                doc.ReportError( new NotSupportedException( "XML data is of an incorrect class" ) );
            }
            else
            {
                switch ( doc.SchemaVersion )
            {
                    // All four known versions share one reading path; they differ only in whether
                    // properties are read.
                    case Drumroll1_0:
                    case Drumroll1_0b2:
                    case Drumroll1_0b3:
                    case Drumroll1_707:
                        XmlNodeList qualifiers = doc.SelectNodesFromRoot( "Qualifiers/Qualifier" );
                        foreach ( XmlNode qualifier in qualifiers )
                        {
                            bool valid = true;
                            XmlNode ecu = qualifier.SelectSingleNode( "Ecu" );
                            XmlNode name = qualifier.SelectSingleNode( "Name" );
                            XmlNode type = qualifier.SelectSingleNode( "Type" );

                            // A qualifier with no Type element is treated as an Instrument.
                            QualifierTypes t = QualifierTypes.Instrument;
                            if ( type != null )
                            {
                                // Enum.Parse is case-sensitive here and throws ArgumentException
                                // for text that is not a QualifierTypes name or number; that
                                // exception is not caught in this method.
                                t = (QualifierTypes)( Enum.Parse( typeof( QualifierTypes ), type.InnerText ) );
                                // Flag containment test: the qualifier passes only when every bit
                                // of t is also set in AllowedTypes. If t has any bit that
                                // AllowedTypes lacks, the AND drops it and the result no longer
                                // equals t.
                                if ( (t & selection.AllowedTypes) != t )
                                {
                                    valid = false;
                                    if ( throwOnUnsupportedQualifiers )
                                        throw new InvalidOperationException( "Current list does not support the selected qualifier type" );
                                }
                            }
                            if ( valid )
                            {
                                Qualifier q = new Qualifier( t, ecu.InnerText, name.InnerText );
                                selection.Add( q );
                                if ( doc.SchemaVersion > Drumroll1_0b3 )
                                {
                                    // Relies on the collection also being a
                                    // NotifyCollection<Qualifier>; values are written into the
                                    // dictionary GetProperties returns for q.
                                    IDictionary<string, string> dictionary = ( selection as NotifyCollection<Qualifier> ).GetProperties( q );
                                    XmlNodeList properties = qualifier.SelectNodes( "Properties/Property" );
                                    foreach ( XmlNode property in properties )
                                    {
                                        // Assignment through the indexer means a repeated property
                                        // Name keeps the value of its last occurrence; each
                                        // Property needs a Name attribute.
                                        dictionary[property.Attributes["Name"].InnerText] = property.InnerText;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        doc.ReportError( new NotSupportedException( "Unsupported schema version encountered" ) );
                        break;
                }
            }
            // Reached on every path that does not throw, including the wrong-class and
            // unknown-version cases.
            loadErrors = doc.LoadErrors;
        }

        /// <summary>
        /// Writes qualifiers in the collection's enumeration order. Each one always gets Ecu, Name,
        /// Type and a Properties element, which is empty when the qualifier has no properties.
        /// </summary>
        internal static void Serialize( string path, QualifierCollection selection )
        {
            ChartSelectionDocument d = new ChartSelectionDocument( );
            XmlNode qualifiers = d.CreateElement( "Qualifiers" );

            foreach ( Qualifier q in selection )
            {
                XmlNode qualifier = d.CreateElement( "Qualifier" );
                XmlNode ecu = d.CreateElement( "Ecu" );
                ecu.InnerText = q.Ecu;
                qualifier.AppendChild( ecu );

                XmlNode name = d.CreateElement( "Name" );
                name.InnerText = q.Name;
                qualifier.AppendChild( name );

                XmlNode type = d.CreateElement( "Type" );
                // Written with ToString so that Enum.Parse in Deserialize can read it back; a
                // combination of flags becomes comma-separated names, which Enum.Parse also
                // accepts.
                type.InnerText = q.Type.ToString( );
                qualifier.AppendChild( type );


                IDictionary<string, string> dictionary = ( selection as NotifyCollection<Qualifier> ).GetProperties( q );
                XmlNode properties = d.CreateElement( "Properties" );
                foreach ( KeyValuePair<string, string> property in dictionary )
                {
                    XmlNode prop = d.CreateElement( "Property" );
                    XmlAttribute name2 = d.CreateAttribute( "Name" );
                    name2.Value = property.Key;
                    prop.Attributes.Append( name2 );
                    prop.InnerText = property.Value;
                    properties.AppendChild( prop );
                }
                qualifier.AppendChild( properties );

                qualifiers.AppendChild( qualifier );
            }

            // The Qualifiers element is fully built before it is attached under the root and
            // saved.
            d.AppendChildUnderRoot( qualifiers );
            d.Save( path );
        }
        #endregion Internal Interface
    }
}
