namespace EvroRia.Extensions.FakeInstruments
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;

    using EvroRia.Common;
    #endregion

    /// <summary>
    /// Manages fake instrument <see cref="IFakeInstrumentFactory">factories</see> and
    /// instantiates instrument channels on demand.
    /// </summary>
    public sealed class FakeInstrumentManager : IDisposable
    {
        #region Fields
        /// <summary>
        /// Every registered qualifier gets this ECU name, and IsFakeInstrument also matches on it.
        /// </summary>
        public const string FakeEcuName = "fake";

        /// <summary>
        /// Resolved once when the type initializes. If no file is at this path, the manager
        /// registers no factories and no qualifiers.
        /// </summary>
        private static readonly string FakeInstrumentsPath =
            Path.Combine(Directories.DrumrollExtensions, "EstimatedInstruments.dll");

        private static FakeInstrumentManager globalInstance;

        private Dictionary<string, IFakeInstrumentFactory> qualifierToFactoryMap =
            new Dictionary<string, IFakeInstrumentFactory>();
        private List<Qualifier> fakeQualifiers = new List<Qualifier>();
        private Dictionary<string, FakeInstrument> instrumentCache =
            new Dictionary<string, FakeInstrument>();
        #endregion
        #region Properties
        /// <summary>
        /// Gets the global FakeInstrumentManager instance.
        /// </summary>
        public static FakeInstrumentManager GlobalInstance
        {
            get
            {
                // The getter goes through Load, so a caller never gets null here.
                Load();
                return globalInstance;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Allows clients to trigger instantiation of the global instance to handle qualifier
        /// registration.
        /// </summary>
        /// <remarks>
        /// Unlike singletons, instantiating this class has side effects, and therefore loading on
        /// demand is not an option.
        /// </remarks>
        public static void Load()
        {
            if (globalInstance == null)
            {
                globalInstance = new FakeInstrumentManager();
            }
        }

        private FakeInstrumentManager()
        {
            // Factories are registered before the event is subscribed, so any cache clear
            // triggered by the event finds the maps already built.
            LoadDefinitions();
            SapiManager.GlobalInstance.ActiveChannelsListChanged += OnActiveChannelsListChanged;
        }

        private void LoadDefinitions()
        {
            if (File.Exists(FakeInstrumentsPath))
            {
                // Only BadImageFormatException is caught. Other failures, such as a duplicate
                // qualifier, escape the constructor, and then Load leaves globalInstance null.
                try
                {
                    // LoadFrom keeps the assembly loaded for the life of the AppDomain. Dispose
                    // does not unload it.
                    Assembly assembly = Assembly.LoadFrom(FakeInstrumentsPath);
                    if (assembly != null)
                    {
                        Type[] exportedTypes = assembly.GetExportedTypes();

                        foreach (Type type in exportedTypes)
                        {
                            // The interface is looked up by simple name. Comparing it with typeof
                            // keeps only factories built against this exact interface type, not a
                            // same-named interface from another assembly.
                            if (type.GetInterface("IFakeInstrumentFactory") == typeof(IFakeInstrumentFactory) &&
                                !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                            {
                                // Abstract factories and those without a public parameterless constructor are skipped.
                                IFakeInstrumentFactory factory = Activator.CreateInstance(type) as
                                    IFakeInstrumentFactory;

                                foreach (String qualifier in factory.GetQualifiers())
                                {
                                    // Dictionary.Add throws ArgumentException if the same
                                    // qualifier name comes from two factories or twice from one.
                                    qualifierToFactoryMap.Add(qualifier, factory);
                                    fakeQualifiers.Add(new Qualifier(QualifierTypes.FakeInstrument, FakeEcuName, qualifier));
                                }
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // Ignore invalid DLLs
                }
            }
        }

        ~FakeInstrumentManager()
        {
            // Releases nothing, because Dispose(false) only acts when disposing is true.
            Dispose(false);
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calling this again is harmless: removing the handler a second time and clearing empty
        /// collections have no effect.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                SapiManager.GlobalInstance.ActiveChannelsListChanged -= OnActiveChannelsListChanged;
                ClearCache();
                qualifierToFactoryMap.Clear();
                fakeQualifiers.Clear();
            }
        }
        #endregion
        #region On___ Methods
        private void OnActiveChannelsListChanged(Object sender, EventArgs e)
        {
            // Cached instruments are dependent on the active channels list; clear cache when the list changes
            ClearCache();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Locates a factory by qualifier and creates an instrument channel from it.
        /// </summary>
        /// <param name="qualifier">Instrument qualifier.</param>
        /// <returns>A fake instrument.</returns>
        private FakeInstrument GetInstrument(string qualifier)
        {
            FakeInstrument instrument = null;

            // A cache hit returns at once. An unknown qualifier returns null.
            if (!instrumentCache.TryGetValue(qualifier, out instrument))
            {
                IFakeInstrumentFactory factory = null;

                if (qualifierToFactoryMap.TryGetValue(qualifier, out factory))
                {
                    // The instrument is built from the active channels at creation time. That is
                    // why the cache is cleared when that list changes.
                    instrument = factory.Create(qualifier, SapiManager.GlobalInstance.ActiveChannels);

                    // A null result is not cached, so the factory is asked again on the next call.
                    if (instrument != null)
                    {
                        instrumentCache.Add(qualifier, instrument);
                    }
                }
            }

            return instrument;
        }

        /// <summary>
        /// Clears the instrument cache.
        /// </summary>
        private void ClearCache()
        {
            instrumentCache.Clear();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns a value indicating whether the specified qualifier refers to a fake instrument.
        /// </summary>
        /// <param name="qualifier">Instrument qualifier.</param>
        /// <returns>True if the qualifier refers to a fake instrument; false otherwise.</returns>
        public static bool IsFakeInstrument(Qualifier qualifier)
        {
            // Either marker is enough, so a qualifier of another type whose ECU is "fake" also
            // counts.
            return qualifier.Type == QualifierTypes.FakeInstrument || qualifier.Ecu == FakeEcuName;
        }

        /// <summary>
        /// Retrieves a fake instrument by its qualifier. 
        /// </summary>
        /// <param name="qualifier">Fake instrument qualifier.</param>
        /// <returns>A fake instrument, or null if it could not be instantiated.</returns>
        public FakeInstrument GetFakeInstrument(Qualifier qualifier)
        {
            // QualifierTypes.None is accepted as well, so an untyped qualifier is looked up by
            // name only.
            if (qualifier.Type != QualifierTypes.FakeInstrument && qualifier.Type != QualifierTypes.None)
            {
                throw new ArgumentException("Qualifier must be for a fake instrument.");
            }

            // Only Name is used. Ecu does not affect the lookup.
            return GetInstrument(qualifier.Name);
        }
        #endregion
        #region Properties
        public ICollection<Qualifier> FakeInstrumentQualifiers
        {
            // The read-only wrapper is a live view. It shows later changes, such as the clear done
            // by Dispose, but callers cannot modify the list.
            get { return this.fakeQualifiers.AsReadOnly(); }
        }
        #endregion
    }
}
