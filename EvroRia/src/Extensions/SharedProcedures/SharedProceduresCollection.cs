using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EvroRia.Common;
using EvroRia.Common.Status;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Collection of definitions for shared procedures.
    /// </summary>
    public sealed class SharedProceduresCollection : IEnumerable<SharedProcedureBase>
    {
        /// <summary>
        /// Collection containing the the definition.
        /// </summary>
        private Dictionary<string, ISharedProcedureFactory> qualifierToFactoryMap = new
            Dictionary<string, ISharedProcedureFactory>();

        /// <summary>
        /// Path in which shared procedure assemblies must be located.
        /// </summary>
        private static readonly string SharedProceduresPath =
            Path.Combine(Directories.DrumrollExtensions, "SharedProcedures");

        /// <summary>
        /// Constructor
        /// </summary>
        internal SharedProceduresCollection()
        {
            // Extensions are loaded eagerly here. The constructor is internal, so instances are
            // obtained through SharedProcedureBase.AvailableProcedures.
            LoadDefinitions();
        }

        /// <summary>
        /// Create an instance of the Shared Procedure Extensions and 
        /// add the extension to the definitions collection.
        /// </summary>
        private void LoadDefinitions()
        {
            // A missing extensions folder leaves the collection empty, with no error.
            if (Directory.Exists(SharedProceduresPath))
            {
                // Subfolders are searched too, so every DLL below the folder is loaded.
                foreach (string dllName in Directory.GetFiles(
                    SharedProceduresPath, "*.dll", SearchOption.AllDirectories))
                {
                    // A null result from LoadAssembly skips that file.
                    Assembly assembly = FileManagement.LoadAssembly(dllName);

                    if (assembly != null)
                    {
                        System.Type[] types = assembly.GetExportedTypes();

                        foreach (System.Type t in types)
                        {
                            // The interface is found by name and then compared with the type this
                            // library references. A factory compiled against a different
                            // ISharedProcedureFactory type is therefore not picked up.
                            if (t.GetInterface("ISharedProcedureFactory") ==
                                typeof(ISharedProcedureFactory) && !t.IsAbstract &&
                                t.GetConstructor(System.Type.EmptyTypes) != null)
                            {
                                // Only TypeInitializationException, from a failing static
                                // initializer, is logged and skipped. The inner exception's
                                // message is preferred because it carries the underlying cause.
                                try
                                {
                                    ISharedProcedureFactory factory = (ISharedProcedureFactory)
                                        System.Activator.CreateInstance(t);

                                    if (factory != null)
                                    {
                                        // we must keep mapping qualifiers to procedure
                                        // factories because every shared procedure
                                        // factory has at least one qualifier, but has
                                        // the possibility of multiple qualifiers.

                                        foreach (string qualifier in factory.GetQualifiers())
                                        {
                                            // Qualifiers must be unique across all factories. A
                                            // duplicate makes Dictionary.Add throw
                                            // ArgumentException, which is not caught here and
                                            // leaves the constructor.
                                            qualifierToFactoryMap.Add(qualifier, factory);
                                        }
                                    }
                                }
                                catch (System.TypeInitializationException e)
                                {
                                    if (e.InnerException != null)
                                    {
                                        StatusLog.Add(new StatusMessage
                                           ("Unabled to load shared procedure extension: " +
                                            e.InnerException.Message,
                                            StatusMessageType.Exception, this));
                                    }
                                    else
                                    {
                                        StatusLog.Add(new StatusMessage
                                           ("Unabled to load shared procedure extension: " +
                                            e.Message,
                                            StatusMessageType.Exception, this));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets an instance of a shared procedure.
        /// </summary>
        /// <param name="fullQualifier">Fully qualified name of the procedure definition.</param>
        /// <returns>Shared procedure based on the specified qualifier.</returns>
        public SharedProcedureBase this[string fullQualifier]
        {
            get
            {
                // Only the text before the first '(' is the lookup key; the full string goes to
                // ParseInputValues. For example, "X(1,2)" looks up "X". A null argument throws at
                // Contains.
                var qualifier = fullQualifier;

                // trim input values off (if applicable)

                if (qualifier.Contains("("))
                {
                    qualifier = qualifier.Substring(0, qualifier.IndexOf('('));
                }

                ISharedProcedureFactory factory;

                if (qualifierToFactoryMap.TryGetValue(qualifier, out factory))
                {
                    var factoryWithInputs = factory as ISharedProcedureFactoryWithInputs;

                    // A factory that takes inputs gets a new input set on every call, filled from
                    // the full string. Other factories get only the bare qualifier, and any
                    // bracketed inputs are ignored.
                    if (factoryWithInputs != null)
                    {
                        var inputs = factoryWithInputs.GetInputDefinitions(qualifier);
                        inputs.ParseInputValues(fullQualifier);

                        return factoryWithInputs.Create(qualifier, inputs);
                    }
                    else
                    {
                        // Every read of the indexer calls Create again; nothing is cached here.
                        return factory.Create(qualifier);
                    }
                }

                // An unknown qualifier gives null rather than an exception.
                return null;
            }
        }

        /// <summary>
        /// Gets the factory that created a particular shared procedure, if it exists.
        /// </summary>
        /// <param name="qualifier">Shared Procedure qualifier, without any inputs appended.</param>
        /// <returns>Procedure factory that created the named procedure, null if it wasn't found.</returns>
        public ISharedProcedureFactory GetFactoryForProcedure(string qualifier)
        {
            ISharedProcedureFactory result = null;

            // This method expects the bare qualifier. A string that still has inputs attached is
            // not trimmed and will not match.
            if (qualifierToFactoryMap.TryGetValue(qualifier, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the input definitions for a particular procedure.
        /// </summary>
        /// <param name="fullQualifier">Fully qualifier sharedware procedure, including optional inputs.</param>
        /// <returns>Inputs which may be set for the named procedure.</returns>
        public SharedProcedureInputCollection GetInputs(string fullQualifier)
        {
            var qualifier = fullQualifier;

            // trim input values off (if applicable)
            
            if (qualifier.Contains("("))
            {
                qualifier = qualifier.Substring(0, qualifier.IndexOf('('));
            }

            ISharedProcedureFactory factory;

            if (qualifierToFactoryMap.TryGetValue(qualifier, out factory))
            {
                var factoryWithInputs = factory as ISharedProcedureFactoryWithInputs;

                // A factory without inputs gives null here, the same result as an unknown
                // qualifier.
                if (factoryWithInputs != null)
                {
                    var inputs = factoryWithInputs.GetInputDefinitions(qualifier);
                    inputs.ParseInputValues(fullQualifier);

                    return inputs;
                }
            }

            return null;
        }

        /// <summary>
        /// Qualifiers for all shared procedures available in the collection.
        /// </summary>
        public ICollection<string> Qualifiers
        {
            get
            {
                // This is the live key collection, so it reflects later Add and Remove calls.
                return qualifierToFactoryMap.Keys;
            }
        }

        /// <summary>
        /// Number of items in the collection.
        /// </summary>
        public int Count
        {
            get { return qualifierToFactoryMap.Count; }
        }

        /// <summary>
        /// Add a shared procedure factory and its corresponding qualifier (unique identifier).
        /// </summary>
        /// <param name="qualifier">Unique identifier to be used to fetch a shared procedure based on the definition.</param>
        /// <param name="factory">Factory used to create an instance of a shared procedure.</param>
        public void Add(string qualifier, ISharedProcedureFactory factory)
        {
            // A duplicate qualifier throws ArgumentException before ListChanged is raised.
            qualifierToFactoryMap.Add(qualifier, factory);
            OnListChanged(this, new System.EventArgs());
        }

        /// <summary>
        /// Remove a shared procedure factory and corresponding qualifier.
        /// </summary>
        /// <param name="qualifier">Unique identifier.</param>
        public void Remove(string qualifier)
        {
            // Removing an absent qualifier is a no-op for the dictionary, but ListChanged is still
            // raised.
            qualifierToFactoryMap.Remove(qualifier);
            OnListChanged(this, new System.EventArgs());
        }

        #region events
        /// <summary>
        /// The ListChanged event is raised when any shared procedure is added or removed from the collection,
        /// although it will only report the fact that the collection has been modified.
        /// </summary>
        public event System.EventHandler ListChanged;

        /// <summary>
        /// The sender argument is ignored; listeners always receive this collection as sender.
        /// </summary>
        private void OnListChanged(object sender, System.EventArgs e)
        {
            if (ListChanged != null)
                ListChanged(this, e);
        }

        #endregion events

        #region IEnumerable<SharedProcedure> Members

        /// <summary>
        /// Gets the IEnumerator for this collection.
        /// </summary>
        /// <returns>IEnumerator for the collection.</returns>
        public IEnumerator<SharedProcedureBase> GetEnumerator()
        {
            // One procedure is created per qualifier, so a factory with several qualifiers yields
            // several procedures. Adding or removing during enumeration makes the dictionary
            // enumerator throw.
            foreach (string s in qualifierToFactoryMap.Keys)
            {
                yield return this[s];
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
