/*
 * Builds a read-only list of troubleshooting providers by loading each DLL in the application
 * startup folder. It keeps only assemblies that carry the provider attribute and are signed with
 * the same public key as this assembly, then creates one instance of each attributed type per
 * supported language, as a hidden, docked Control. Supported languages are worked out once and
 * cached in a static field. The list is sorted so providers in the current UI culture come first,
 * then tree-type providers, and the query methods return the first non-empty answer in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using EvroRia;
using EvroRia.Common;
using EvroRia.Interfaces;
using EvroRia.Reflection;

using SapiLayer1;

namespace EvroRia.Collections
{
    public class TroubleshootingProviderCollection : System.Collections.ObjectModel.ReadOnlyCollection<ITroubleshootingProvider>
    {
        private static IEnumerable<CultureInfo> supportedLanguages;

        /// <summary>
        /// All scanning, assembly loading and provider creation happen here, so an
        /// ArgumentException from AddProvider escapes the constructor.
        /// </summary>
        public TroubleshootingProviderCollection()
            : base(new List<ITroubleshootingProvider>())
        {
            ScanForProviders();
        }

        internal static IEnumerable<CultureInfo> SupportedLanguages
        {
            get
            {
                // Computed on first access only; later changes to the thread or installed culture
                // do not refresh the cached set.
                if (supportedLanguages == null)
                {
                    List<CultureInfo> cultureInfos = new List<CultureInfo>();

                    if (Directory.Exists(Directories.LocalizedTroubleshooting(Thread.CurrentThread.CurrentUICulture)))
                    {
                        cultureInfos.Add(Thread.CurrentThread.CurrentUICulture);
                    }

                    if (Directory.Exists(Directories.LocalizedTroubleshooting(CultureInfo.InstalledUICulture)))
                    {
                        cultureInfos.Add(CultureInfo.InstalledUICulture);
                    }

                    if (Directory.Exists(Directories.LocalizedTroubleshooting(CultureInfo.GetCultureInfo("en-US"))))
                    {
                        cultureInfos.Add(CultureInfo.GetCultureInfo("en-US"));
                    }

                    // Distinct drops repeats: if the current and installed UI cultures are both
                    // en-US and that folder exists, one entry remains, not three.
                    supportedLanguages = cultureInfos.Distinct();
                }

                return supportedLanguages;
            }
        }

        private void ScanForProviders()
        {
            // Providers are gathered in a local list and only added to Items after the sort, so
            // the collection's order is the sorted order.
            List<ITroubleshootingProvider> providers = new List<ITroubleshootingProvider>();

            //search dlls
            string[] assemblies = Directory.GetFiles(Application.StartupPath, "*.dll");

            foreach (string assembly in assemblies)
            {
                // The inner scan is a lazy iterator, so the key check and provider creation for
                // each assembly run while AddRange enumerates it.
                providers.AddRange(ScanForProviders(FileManagement.LoadAssembly(assembly), SupportedLanguages));
            }

            //sort by language first then by troubleshooting task
            providers.OrderByDescending(p => p.Language == Thread.CurrentThread.CurrentUICulture).ThenByDescending(p => p.Type == TroubleshootingType.Trees).ToList().ForEach(Items.Add);
        }

        /// <summary>
        /// scans an assembly for objects that have the TroubleshootingProvider attribute that comply to the ITroubleshootingProvider interface.
        /// </summary>
        /// <param name="assemblyToScan">assembly to scan</param>
        private IEnumerable<ITroubleshootingProvider> ScanForProviders(Assembly assemblyToScan, IEnumerable<CultureInfo> languages)
        {
            // A null assembly yields no providers instead of failing.
            if (assemblyToScan != null)
            {
                object[] customAttributes = assemblyToScan.GetCustomAttributes(typeof(TroubleshootingProviderAttribute), false);

                if (customAttributes.Length > 0)
                {
                    // The signing key is checked before any type from the assembly is
                    // instantiated.
                    if (IsKeyEqual(assemblyToScan))
                    {
                        foreach (TroubleshootingProviderAttribute providerAttribute in customAttributes)
                        {
                            foreach (CultureInfo cultureInfo in languages)
                            {
                                // Each attribute yields one provider per language; one attribute
                                // and two supported languages give two instances.
                                yield return AddProvider(providerAttribute.DataType, cultureInfo);
                            }
                        }
                    }
                }
            }
        }

        private ITroubleshootingProvider AddProvider(Type type, CultureInfo language)
        {
            // GetInterface matches by name, so comparing against this assembly's
            // ITroubleshootingProvider type rejects a same-named interface from another assembly;
            // the type must also derive from Control.
            if (type.GetInterface("ITroubleshootingProvider") != typeof(ITroubleshootingProvider) ||
                !type.IsSubclassOf(typeof(Control)))
            {
                throw new ArgumentException("type must be both Control and ITroubleshootingProvider", "type");
            }

            //create instance (pass locale so provider can decide which language to load)
            Control provider = Activator.CreateInstance(type, language) as Control;
            // Because of the check above, the type implements the interface, so this cast yields
            // the same object as the Control. Activator needs a constructor that takes a
            // CultureInfo.
            ITroubleshootingProvider itp = provider as ITroubleshootingProvider;

            provider.Name = string.Format(CultureInfo.InvariantCulture, "provider{0}", Items.IndexOf(itp));
            // Each provider fills its host, can receive focus and starts hidden.
            provider.Dock = DockStyle.Fill;
            provider.TabStop = true;
            provider.Hide();

            return itp;
        }

        /// <summary>
        /// checks if the public key that signed the assemblyToCheck is equal to the key that signed the assembly 
        /// where the objects of the Troubleshooting Provider Collection are defined.
        /// </summary>
        /// <param name="assemblyToCheck">assembly to check</param>
        /// <returns> true if equals, false otherwise</returns>
        private bool IsKeyEqual(Assembly assemblyToCheck)
        {
            bool returnValue = false;

            byte[] originalKey = this.GetType().Assembly.GetName().GetPublicKey();
            byte[] keyToCheck = assemblyToCheck.GetName().GetPublicKey();

            // Keys of different lengths never match; equal lengths are compared byte by byte, and
            // the loop stops at the first differing byte.
            if (originalKey.Length == keyToCheck.Length)
            {
                returnValue = true;

                for (int i = 0; i < originalKey.Length && returnValue != false; i++)
                {
                    if (originalKey[i] != keyToCheck[i])
                    {
                        returnValue = false;
                    }
                }
            }

            return returnValue;
        }

        public ITroubleshootingTask GetFaultCodeTask(FaultCode fault, EquipmentType equipment)
        {
            // Returns the first non-null task in collection order, so a current-language provider
            // wins over others; null if none has one.
            ITroubleshootingTask task = null;

            foreach (ITroubleshootingProvider provider in this)
            {
                ITroubleshootingTask providerTask = provider.GetFaultCode(fault, equipment);
                if (providerTask != null)
                {
                    task = providerTask;
                    break;
                }
            }

            return task;
        }

        public TroubleshootingType HasFaultCodeTask(FaultCode fault, IEnumerable<EquipmentType> equipmentTypes)
        {
            // Stays None when the collection is empty or no provider knows the fault code;
            // otherwise the first provider's non-None type is returned.
            TroubleshootingType troubleshootingTask = TroubleshootingType.None;

            foreach (ITroubleshootingProvider provider in this)
            {
                TroubleshootingType providerTask = provider.HasFaultCode(fault, equipmentTypes);
                
                if (providerTask != TroubleshootingType.None)
                {
                    troubleshootingTask = providerTask;
                    break;
                }
            }

            return troubleshootingTask;
        }

        /// <summary>
        /// Tells caller if there is any content available
        /// </summary>
        public bool ContainsCollections()
        {
            // True as soon as any provider reports at least one help library.
            bool contains = false;

            foreach (ITroubleshootingProvider provider in this)
            {
                IList<IHelpLibrary> topics = provider.GetCollections();

                if (topics.Count > 0)
                {
                    contains = true;
                    break;
                }
            }

            return contains;
        }

        public bool CanTroubleshootSymptoms(IEnumerable<EquipmentType> equipmentType)
        {
            // Requires a global SapiManager instance with at least one active channel; the &&
            // short-circuits, so providers are only asked about symptom groups when that holds.
            return (SapiManager.GlobalInstance != null && SapiManager.GlobalInstance.ActiveChannels.Any()) &&
                this.Where(provider => provider.HasGroups(TroubleshootingTask.Symptoms, equipmentType)).Any();
        }
    }
}
