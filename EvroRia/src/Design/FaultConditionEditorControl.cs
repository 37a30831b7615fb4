/*
 * Edits a FaultCondition, which is a condition type plus a list of fault qualifiers, inside a
 * drop-down. Radio buttons pick the kind of condition, a check box switches between the actionable
 * and present variants, and two checked lists offer the fault codes. The Value setter loads
 * valueType and valueFaults. InternalStart then brings the check marks and radios into line with
 * them and fills the lists once from offline connections for each ECU's current diagnosis
 * variants. After that, the radio and item-check handlers keep the two fields in step with the
 * controls, and the Value getter builds the result. Both lists hold the same items, and only one
 * is shown at a time.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using SapiLayer1;
using System.Collections.Generic;
using EvroRia.Common;
using System.Linq;

namespace EvroRia.Design {
   public partial class FaultConditionEditorControl : DropDownEditorControlBase {
      /// <summary>
      /// Condition type being edited; the Value setter sets it, and the radio and active-only
      /// handlers rewrite it as the user clicks.
      /// </summary>
      private FaultConditionType valueType;
      /// <summary>
      /// Selected qualifiers, shared by both lists; the setter fills it with a new List built from
      /// fault.Faults, so edits here do not change the incoming condition's collection.
      /// </summary>
      private List<Qualifier> valueFaults;

      /// <summary>
      /// InitializeComponent must run first because SetAnyListVisible uses the table and lists it
      /// creates, so a fresh control starts with the Any list shown.
      /// </summary>
      public FaultConditionEditorControl() {
         InitializeComponent();
         SetAnyListVisible();
      }

      public override object Value {
         get {
            switch (valueType) {
            case FaultConditionType.WhenAnySpecifiedFaultsArePresent:
            case FaultConditionType.WhenAllSpecifiedFaultsAreAPresent:
            case FaultConditionType.WhenAnySpecifiedFaultsAreActionable:
            case FaultConditionType.WhenAllSpecifiedFaultsAreActionable:
               // The four types that name specific faults throw on an empty selection instead of
               // returning a condition; other types are returned with whatever valueFaults holds,
               // which the None, Any and No handlers clear.
               if (valueFaults.Count == 0) {
                  throw new InvalidOperationException("A fault must be selected");
               }
               break;
            }
            return new FaultCondition(valueType, valueFaults);
         }
         protected set {
            // Null resets to None with no faults; any other value is expected to be a
            // FaultCondition.
            if (value == null) {
               valueType = FaultConditionType.None;
               valueFaults = new List<Qualifier>();
            }
            else {
               FaultCondition fault = value as FaultCondition;
               valueType = fault.Type;
               valueFaults = new List<Qualifier>(fault.Faults);
            }
         }
      }

      protected override void InternalStart() {
         // Check states left from an earlier start are reset from valueFaults before the radio
         // handlers read them.
         ResetListChecks(checkedListBoxAll);
         ResetListChecks(checkedListBoxAny);
         // Verify consistency between valueType and radio buttons
         UpdateRadioOptions();
         // Fills the lists only on the first start that finds them empty; new items take their
         // check state from valueFaults in AddToCheckboxList, so they agree with the reset above.
         PopulateFaults();
         base.InternalStart();
      }

      /// <summary>
      /// Setting a radio's Checked raises its handler, which rewrites valueType from the check
      /// box's current state, and a changed check box then raises OnActiveOnlyCheckedChanged to
      /// correct it. For example, with WhenAnyFaultsAreActionable and the box clear, radioAny
      /// yields WhenAnyFaultsArePresent, then checking the box turns it back into
      /// WhenAnyFaultsAreActionable. None leaves the check box as it is.
      /// </summary>
      private void UpdateRadioOptions() {
         switch (valueType) {
         case FaultConditionType.None:
            radioNone.Checked = true;
            break;
         case FaultConditionType.WhenAllSpecifiedFaultsAreActionable:
            radioAllSelected.Checked = true;
            checkBoxActiveOnly.Checked = true;
            break;
         case FaultConditionType.WhenAllSpecifiedFaultsAreAPresent:
            radioAllSelected.Checked = true;
            checkBoxActiveOnly.Checked = false;
            break;
         case FaultConditionType.WhenAnyFaultsAreActionable:
            radioAny.Checked = true;
            checkBoxActiveOnly.Checked = true;
            break;
         case FaultConditionType.WhenAnyFaultsArePresent:
            radioAny.Checked = true;
            checkBoxActiveOnly.Checked = false;
            break;
         case FaultConditionType.WhenAnySpecifiedFaultsAreActionable:
            radioAnySelected.Checked = true;
            checkBoxActiveOnly.Checked = true;
            break;
         case FaultConditionType.WhenAnySpecifiedFaultsArePresent:
            radioAnySelected.Checked = true;
            checkBoxActiveOnly.Checked = false;
            break;
         case FaultConditionType.WhenNoFaultsAreActionable:
            radioNo.Checked = true;
            checkBoxActiveOnly.Checked = true;
            break;
         case FaultConditionType.WhenNoFaultsArePresent:
            radioNo.Checked = true;
            checkBoxActiveOnly.Checked = false;
            break;
         }
      }

      /// <summary>
      /// Loads the fault codes only while checkedListBoxAll is empty. Each distinct variant,
      /// compared by ToString, opens an offline channel, and every fault code becomes an item keyed
      /// by ECU name and code. The first item for a given qualifier string is kept and later ones
      /// are skipped. The same item object goes into both lists. With no SapiManager or Sapi the
      /// lists stay empty, so the next start tries again.
      /// </summary>
      private void PopulateFaults() {
         if (checkedListBoxAll.Items.Count == 0) {
            Sapi sapi = SapiManager.GlobalInstance == null ? null : SapiManager.GlobalInstance.Sapi;
            if (sapi != null) {
               List<String> foundFaultCodes = new List<string>();
               foreach (Ecu ecu in sapi.Ecus) {
                  IDictionary<String, DiagnosisVariant> activeVariants = SapiManager.GetCurrentDiagnosisVariants(ecu);
                  List<String> addedVariants = new List<string>();
                  foreach (KeyValuePair<String, DiagnosisVariant> entry in activeVariants) {
                     if (!addedVariants.Contains(entry.Value.ToString())) {
                        Channel channel = SapiManager.GlobalInstance.OpenOfflineConnection(entry.Value);
                        if (channel != null) {
                           foreach (FaultCode fltCode in channel.FaultCodes) {
                              Qualifier qualifier = new Qualifier(channel.Ecu.Name, fltCode.Code);
                              if (!foundFaultCodes.Contains(qualifier.ToString())) {
                                 FaultCodeListItem item = new FaultCodeListItem(qualifier, fltCode.Text);
                                 AddToCheckboxList(item, checkedListBoxAll);
                                 AddToCheckboxList(item, checkedListBoxAny);
                                 foundFaultCodes.Add(qualifier.ToString());
                              }
                           }
                        }
                        // The variant is recorded even when no channel opened, so it is not tried
                        // again for this ECU.
                        addedVariants.Add(entry.Value.ToString());
                     }
                  }
               }
            }
         }
      }

      private void AddToCheckboxList(FaultCodeListItem item, CheckedListBox checkedListBox) {
         checkedListBox.Items.Add(item, valueFaults.Contains(item.Qualifier));
      }

      /// <summary>
      /// SetItemChecked raises ItemCheck, which routes through OnItemCheckAll or OnItemCheckAny;
      /// because the new state comes from valueFaults, those calls leave the set unchanged.
      /// </summary>
      private void ResetListChecks(CheckedListBox list) {
         for (int i = 0; i < list.Items.Count; i++) {
            FaultCodeListItem item = (FaultCodeListItem)list.Items[i];
            list.SetItemChecked(i, valueFaults.Contains(item.Qualifier));
         }
      }

      /// <summary>
      /// Row 4 holds checkedListBoxAll and row 2 checkedListBoxAny; the shown list's row gets the
      /// percentage height while the hidden one's row auto-sizes. Enabled is restored because the
      /// None, Any and No handlers disable both lists.
      /// </summary>
      private void SetAllListVisible() {
         tableLayoutPanel.RowStyles[2].SizeType = SizeType.AutoSize;
         tableLayoutPanel.RowStyles[4].SizeType = SizeType.Percent;
         checkedListBoxAny.Visible = false;
         checkedListBoxAll.Visible = true;
         checkedListBoxAll.Enabled = true;
      }

      private void SetAnyListVisible() {
         tableLayoutPanel.RowStyles[2].SizeType = SizeType.Percent;
         tableLayoutPanel.RowStyles[4].SizeType = SizeType.AutoSize;
         checkedListBoxAll.Visible = false;
         checkedListBoxAny.Visible = true;
         checkedListBoxAny.Enabled = true;
      }

      /// <summary>
      /// Makes valueFaults match this list's check marks for its own items only; qualifiers not in
      /// the list are kept. For example, {A} with A unchecked and B checked becomes {B}.
      /// </summary>
      private void UpdateValueFromList(CheckedListBox list) {
         for (int i = 0; i < list.Items.Count; i++) {
            if (list.GetItemChecked(i)) {
               AddToValueList(i, list);
            }
            else {
               RemoveFromValueList(i, list);
            }
         }
      }

      private void AddToValueList(int index, CheckedListBox list) {
         FaultCodeListItem item = (FaultCodeListItem)list.Items[index];
         // The Contains check keeps each qualifier in valueFaults at most once.
         if (!valueFaults.Contains(item.Qualifier)) {
            valueFaults.Add(item.Qualifier);
         }
      }

      private void RemoveFromValueList(int index, CheckedListBox list) {
         FaultCodeListItem item = (FaultCodeListItem)list.Items[index];
         if (valueFaults.Contains(item.Qualifier)) {
            valueFaults.Remove(item.Qualifier);
         }
      }

      /// <summary>
      /// ItemCheck fires before the box changes state, so CurrentValue and NewValue give the
      /// transition; only Unchecked to Checked adds and only Checked to Unchecked removes, and
      /// other transitions are ignored.
      /// </summary>
      private void OnItemCheckAll(object sender, ItemCheckEventArgs e) {
         if (e.CurrentValue == System.Windows.Forms.CheckState.Unchecked && e.NewValue == System.Windows.Forms.CheckState.Checked) {
            AddToValueList(e.Index, checkedListBoxAll);
         }
         else if (e.CurrentValue == System.Windows.Forms.CheckState.Checked && e.NewValue == System.Windows.Forms.CheckState.Unchecked) {
            RemoveFromValueList(e.Index, checkedListBoxAll);
         }
      }

      private void OnItemCheckAny(object sender, ItemCheckEventArgs e) {
         if (e.CurrentValue == System.Windows.Forms.CheckState.Unchecked && e.NewValue == System.Windows.Forms.CheckState.Checked) {
            AddToValueList(e.Index, checkedListBoxAny);
         }
         else if (e.CurrentValue == System.Windows.Forms.CheckState.Checked && e.NewValue == System.Windows.Forms.CheckState.Unchecked) {
            RemoveFromValueList(e.Index, checkedListBoxAny);
         }
      }

      /// <summary>
      /// None clears the selection and disables both lists and the active-only box; the shown list
      /// stays visible but greyed.
      /// </summary>
      private void OnNoneCheckedChanged(object sender, EventArgs e) {
         if (radioNone.Checked) {
            valueFaults.Clear();
            valueType = FaultConditionType.None;
            checkedListBoxAny.Enabled = false;
            checkedListBoxAll.Enabled = false;
            checkBoxActiveOnly.Enabled = false;
         }
      }

      /// <summary>
      /// Any and No carry no selection, so faults are cleared and only the active-only box stays
      /// usable.
      /// </summary>
      private void OnAnyCheckedChanged(object sender, EventArgs e) {
         if (radioAny.Checked) {
            valueFaults.Clear();
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAnyFaultsAreActionable : FaultConditionType.WhenAnyFaultsArePresent;
            checkedListBoxAny.Enabled = false;
            checkedListBoxAll.Enabled = false;
            checkBoxActiveOnly.Enabled = true;
         }
      }

      private void OnNoCheckedChanged(object sender, EventArgs e) {
         if (radioNo.Checked) {
            valueFaults.Clear();
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenNoFaultsAreActionable : FaultConditionType.WhenNoFaultsArePresent;
            checkedListBoxAny.Enabled = false;
            checkedListBoxAll.Enabled = false;
            checkBoxActiveOnly.Enabled = true;
         }
      }

      /// <summary>
      /// Keeps valueFaults but rebuilds it from the Any list's marks, since the All list may have
      /// changed the shared set. For example, A checked only in the All list and B only in the Any
      /// list leaves {B} after switching here.
      /// </summary>
      private void OnAnySelectedCheckedChanged(object sender, EventArgs e) {
         if (radioAnySelected.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAnySpecifiedFaultsAreActionable : FaultConditionType.WhenAnySpecifiedFaultsArePresent;
            UpdateValueFromList(checkedListBoxAny);
            SetAnyListVisible();
            checkBoxActiveOnly.Enabled = true;
         }
      }

      private void OnAllSelectedCheckedChanged(object sender, EventArgs e) {
         if (radioAllSelected.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAllSpecifiedFaultsAreActionable : FaultConditionType.WhenAllSpecifiedFaultsAreAPresent;
            UpdateValueFromList(checkedListBoxAll);
            SetAllListVisible();
            checkBoxActiveOnly.Enabled = true;
         }
      }

      /// <summary>
      /// Recomputes valueType for whichever radio is checked and leaves valueFaults untouched; with
      /// None the box is disabled and the type stays None.
      /// </summary>
      private void OnActiveOnlyCheckedChanged(object sender, EventArgs e) {
         if (radioNone.Checked) {
            valueType = FaultConditionType.None;
         }
         if (radioAny.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAnyFaultsAreActionable : FaultConditionType.WhenAnyFaultsArePresent;
         }
         if (radioNo.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenNoFaultsAreActionable : FaultConditionType.WhenNoFaultsArePresent;
         }
         if (radioAnySelected.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAnySpecifiedFaultsAreActionable : FaultConditionType.WhenAnySpecifiedFaultsArePresent;
         }
         if (radioAllSelected.Checked) {
            valueType = checkBoxActiveOnly.Checked ? FaultConditionType.WhenAllSpecifiedFaultsAreActionable : FaultConditionType.WhenAllSpecifiedFaultsAreAPresent;
         }
      }
   }
}
