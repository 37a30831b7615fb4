/*
 * Provides a base for design-time property editors that open a modal dialog to pick qualifiers,
 * and builds the tree of qualifiers such a dialog offers. EditValue gets the Windows Forms editor
 * service from the provider and hands the work to a subclass's EditValueInternal. If that yields
 * null, it falls back to the base editor. A subclass can turn an object's InstrumentTypeAttribute
 * entries into a type mask with AllowedTypesOfObject and pass that mask to GetBaseTree.
 * GetBaseTree takes the tree from a QualifierEditorTreeAttribute on the edited property, or else
 * builds one from virtual, fake and per-ECU qualifiers held by global managers.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms.Design;
using EvroRia.Collections;

namespace EvroRia.Common.Design
{
   /// <summary>
   /// base class for qualifier editors
   /// </summary>
   public abstract class QualifierEditorBase : UITypeEditor
   {
      #region overrides of UITypeEditor

      /// <summary>abstract method for internal use</summary>
      /// <param name="context">The context.</param>
      /// <param name="provider">The provider.</param>
      /// <param name="editorService">The editor service.</param>
      /// <param name="value">The value.</param>
      /// <returns>the new value</returns>
      protected abstract object EditValueInternal(ITypeDescriptorContext context, IServiceProvider provider,
         IWindowsFormsEditorService editorService, object value);

      /// <summary>enables this instance to act as modal</summary>
      /// <param name="context">The context.</param>
      /// <returns>modal is returned </returns>
      [SecurityPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
      public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
      {
         // Modal makes the property grid show an ellipsis button, and clicking it calls EditValue.
         return UITypeEditorEditStyle.Modal;
      }

      /// <summary>initializes the specified context.</summary>
      /// <param name="context">The context.</param>
      /// <param name="provider">The provider.</param>
      /// <param name="value">The value.</param>
      /// <returns>value</returns>
      [SecurityPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
      public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
      {
         // returnValue stays null when context or provider is null or no editor service is
         // offered, so the base editor's value is used in those cases.
         object returnValue = null;
         if (context != null && provider != null)
         {
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService != null)
            {
               returnValue = EditValueInternal(context, provider, editorService, value);
            }
         }
         // The same fallback covers a null result from EditValueInternal, so null from a subclass
         // keeps the value passed in rather than clearing the property.
         if (returnValue == null)
         {
            returnValue = base.EditValue(context, provider, value);
         }
         // This is raised on every call that has a context, even when the value came back
         // unchanged through the fallback.
         if (context != null)
            context.OnComponentChanged();
         return returnValue;
      }

      /// <summary>returns the allowed types of the objects attributes</summary>
      protected static QualifierTypes AllowedTypesOfObject(object value)
      {
         // value must not be null, since GetType is called on it; inherited attributes count
         // because the second argument is true.
         QualifierTypes type = QualifierTypes.None;
         object[] attribs = value.GetType().GetCustomAttributes(typeof(InstrumentTypeAttribute), true);
         if (attribs.Length > 0)
         {
            // Flags from all attributes are OR-ed: one attribute with Instrument and one with
            // Parameter give Instrument | Parameter. With no attributes the mask stays None, which
            // BuildDefaultBaseTree rejects.
            foreach (InstrumentTypeAttribute instrumentTypeAttribute in attribs)
            {
               type |= instrumentTypeAttribute.DataType;
            }
         }
         return type;
      }

      /// <summary>
      /// creates or reads the base tree containing the qualifiers for the editor
      /// </summary>
      /// <param name="context">The context.</param>
      /// <param name="allowedTypes">The allowed types.</param>
      /// <returns>returns the base tree containing the qualifiers for the editor</returns>
      protected static QualifierTreeItem GetBaseTree(ITypeDescriptorContext context, QualifierTypes allowedTypes)
      {
         QualifierTreeItem baseTree = null;

         // context and its PropertyDescriptor must be non-null, and only the first
         // QualifierEditorTreeAttribute found is asked for a tree.
         foreach (Attribute attribute in context.PropertyDescriptor.Attributes)
         {
            QualifierEditorTreeAttribute qualifierEditorTreeAttribute = attribute as QualifierEditorTreeAttribute;
            if (qualifierEditorTreeAttribute != null)
            {
               baseTree = qualifierEditorTreeAttribute.GetBaseTree(allowedTypes);
               break;
            }
         }

         // This also covers an attribute whose GetBaseTree returned null.
         if (baseTree == null)
         {
            baseTree = BuildDefaultBaseTree(allowedTypes);
         }
         return baseTree;
      }
      #endregion

      /// <summary>creates the virtual instrument tree (new design time mechanism before diagnosis is created during runtime) </summary>
      private static QualifierTreeItem BuildDefaultBaseTree(QualifierTypes allowedTypes)
      {
         // The unnamed root collects, in order, a virtual folder, a fake folder and then one node
         // per ECU, each included only when its type flag or content allows.
         QualifierTreeItem baseTree = new QualifierTreeItem(string.Empty);

         // A None mask would select no category at all, so it is refused before any manager is
         // queried.
         if (allowedTypes == QualifierTypes.None)
            throw new InvalidOperationException(@"unknown qualifier type");


         SapiLayer1.Sapi sapi = SapiManager.GlobalInstance.Sapi;
         if ((allowedTypes & QualifierTypes.Instrument) != 0)
         {
            // starting at this hierarchy level always virtual instruments
            QualifierTreeItem virtualInstruments = new QualifierTreeItem(@"virtual");
            // Every virtual qualifier is listed under its own name, without regard to the finer
            // type flags in allowedTypes.
            foreach (Qualifier virtualQualifier in MappingsManager.GlobalInstance.VirtualQualifiers)
            {
               virtualInstruments.AddQualifier(virtualQualifier.Name, virtualQualifier);
            }
            // there is no need to add an empty virtual instrument folder
            if (virtualInstruments.ChildrenCount > 0)
            {
               baseTree.Add(virtualInstruments);
            }
         }


         {
            if ((allowedTypes & QualifierTypes.FakeInstrument) != 0)
            {
               // and fake instruments
               var fakeQualifiers = Extensions.FakeInstruments.FakeInstrumentManager.GlobalInstance.FakeInstrumentQualifiers;
               // As with the virtual folder, an empty fake folder is left out.
               if (fakeQualifiers.Count > 0)
               {
                  var fakeInstruments = new QualifierTreeItem(@"fake");
                  foreach (Qualifier fakeQualifier in fakeQualifiers)
                  {
                     fakeInstruments.AddQualifier(fakeQualifier.Name, fakeQualifier);
                  }
                  baseTree.Add(fakeInstruments);
               }
            }

            // Each ECU gets a node named by its display name, and that node is added to the root
            // even when it ends up with no variant children.
            foreach (var ecu in sapi.Ecus)
            {
               var diagnosisVariants = SapiManager.GetCurrentDiagnosisVariants(ecu);

               // Collection of all diagnosis variants referenced by variant names
               var referencedDiagnosisVariants = new System.Collections.Generic.Dictionary<SapiLayer1.DiagnosisVariant, QualifierTreeItem>();
               // Several variant names can point to the same diagnosis variant, so items are keyed
               // by the variant object and share one tree item. For example, keys "" and "B" both
               // mapping to variant V1 first create "_default (V1)", which the second pass renames
               // to "B, _default (V1)".
               foreach (var diagnosisVariant in diagnosisVariants)
               {
                  var variantName = string.IsNullOrEmpty(diagnosisVariant.Key) ? @"_default" : diagnosisVariant.Key;

                  QualifierTreeItem diagnosisVariantTreeItem;
                  if (referencedDiagnosisVariants.TryGetValue(diagnosisVariant.Value, out diagnosisVariantTreeItem))
                  {
                     // found, merge with variant names
                     diagnosisVariantTreeItem.Name = variantName + @", " + diagnosisVariantTreeItem.Name;
                  }
                  else
                  {
                     var variantTreeItemName = variantName + @" (" + diagnosisVariant.Value.Name + @")";
                     diagnosisVariantTreeItem = new QualifierTreeItem(variantTreeItemName);

                     referencedDiagnosisVariants.Add(diagnosisVariant.Value, diagnosisVariantTreeItem);

                     // An offline connection is opened only once per distinct variant. If it is
                     // null, the variant node still appears, but it has no category folders.
                     var diagnosisConnection = SapiManager.GlobalInstance.OpenOfflineConnection(diagnosisVariant.Value);

                     if (diagnosisConnection != null)
                     {
                        // Unlike the virtual and fake folders, each category folder below is added
                        // even when the connection supplies no qualifiers for it.
                        if ((allowedTypes & QualifierTypes.Instrument) != 0)
                        {
                           var instruments = new QualifierTreeItem(@"Instruments");
                           instruments.AddQualifiers(diagnosisConnection.Instruments, QualifierTypes.Instrument);

                           diagnosisVariantTreeItem.Add(instruments);
                        }
                        if ((allowedTypes & QualifierTypes.EcuInformation) != 0)
                        {
                           var ecuInfos = new QualifierTreeItem(@"EcuInfos");
                           ecuInfos.AddQualifiers(diagnosisConnection.EcuInfos, QualifierTypes.EcuInformation);
                           diagnosisVariantTreeItem.Add(ecuInfos);
                        }

                        if ((allowedTypes & QualifierTypes.Parameter) != 0)
                        {
                           var parameters = new QualifierTreeItem(@"Parameters");
                           parameters.AddQualifiers(diagnosisConnection.Parameters, QualifierTypes.Parameter);
                           diagnosisVariantTreeItem.Add(parameters);
                        }
                        if ((allowedTypes & QualifierTypes.ServiceRoutine) != 0)
                        {
                           var services = new QualifierTreeItem(@"Services");
                           services.AddQualifiers(diagnosisConnection.Services, QualifierTypes.ServiceRoutine);
                           diagnosisVariantTreeItem.Add(services);
                        }
                        if ((allowedTypes & QualifierTypes.ServiceRoutineOutput) != 0)
                        {
                           // Services with zero outputs or with several outputs are left out of
                           // this folder.
                           var serviceOutputs = new QualifierTreeItem(@"Service Outputs");
                           // Create qualifiers only for services with one output to prevent duplicate names
                           serviceOutputs.AddQualifiers(diagnosisConnection.Services.Where(s => s.OutputValues.Count == 1).ToList(), QualifierTypes.ServiceRoutineOutput);
                           
                           diagnosisVariantTreeItem.Add(serviceOutputs);
                        }
                        if ((allowedTypes & QualifierTypes.FaultCode) != 0)
                        {
                           var faultCodes = new QualifierTreeItem(@"Fault Codes");
                           faultCodes.AddQualifiers(diagnosisConnection.FaultCodes, QualifierTypes.FaultCode);
                           diagnosisVariantTreeItem.Add(faultCodes);
                        }
                     }
                  }
               }

               var ecuWithinEcus = new QualifierTreeItem(ecu.DisplayName);
               // Each distinct variant item, with its merged name, goes under the ECU node only
               // after all of the ECU's variant names have been processed, so that the merged
               // names are complete.
               foreach (var referencedDiagnosisVariantTreeItem in referencedDiagnosisVariants.Values)
               {
                  ecuWithinEcus.Add(referencedDiagnosisVariantTreeItem);
               }
               baseTree.Add(ecuWithinEcus);
            }
            return baseTree;
         }
      }
   }
}
