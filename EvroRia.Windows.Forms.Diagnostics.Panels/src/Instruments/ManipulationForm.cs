/*
 * Keeps one tool window that lists values whose device responses are overridden, grouped under one
 * row per controller channel, and lets the user edit, add and remove those overrides. The static
 * entry points call EnsureCreated, which starts the window on its own thread and waits until
 * OnLoad signals that it is ready. After that they hand work to the window with BeginInvoke, so
 * every list change runs on the window's thread. Editing the value column sets an instrument or
 * service override or applies a fault code status. Removing a row, disconnecting its channel or
 * closing the window clears the override again.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using EvroRia.Collections;
using EvroRia.Common;
using EvroRia.Common.Design;
using EvroRia.Design;
using EvroRia.Extensions;
using EvroRia.Extensions.SharedProcedures;
using EvroRia.UnitConversion;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    public class ManipulationForm : Form
    {
        /// <summary>
        /// Set and cleared by the window's own thread in ManipulationFormThreadFunc and read by the
        /// static entry points on their callers' threads; null while no window exists.
        /// </summary>
        private static ManipulationForm globalInstance;
        /// <summary>
        /// Written by ShowManipulationMenuStrip just before the menu opens and read by
        /// manipulationItem_Click, so it always belongs to the most recent menu request.
        /// </summary>
        private static ISharedProcedureFactory selectedFactory;
        private static ContextMenuStrip manipulationMenuStrip;
        /// <summary>
        /// The window whose closing also closes this one; chosen in the constructor.
        /// </summary>
        private Form mainForm;
        /// <summary>
        /// Set at the end of OnLoad to release EnsureCreated, and disposed in Dispose.
        /// </summary>
        private ManualResetEvent formStartedEvent;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private Button buttonAdd;
        private Button buttonRemove;
        private ListViewEx listViewExContent;
        private ColumnHeader columnHeaderQualifier;
        private ColumnHeader columnHeaderValue;
        private ColumnHeader columnHeaderUnits;

        /// <summary>
        /// Creates the window if needed, then selects the item's row, adding the row first when it
        /// is not listed yet.
        /// </summary>
        public static void Show(DataItem dataItem)
        {
            EnsureCreated();

            globalInstance.SelectItem(dataItem);
        }

        /// <summary>
        /// Both branches first require the application-wide manipulation permission; with an item,
        /// that item's own channel must be online, so the item needs a channel.
        /// </summary>
        public static bool CanManipulate(DataItem dataItem)
        {
            // Fault codes on roll-call channels are excluded, matching GetBaseTree. With no data
            // item, only the global online state is checked.
            return dataItem != null
                ? ApplicationInformation.CanManipulateDeviceResponses &&
                    dataItem.Channel.Online && !(dataItem is FaultCodeDataItem && dataItem.Channel.IsRollCall)
                : ApplicationInformation.CanManipulateDeviceResponses && SapiManager.GlobalInstance.Online;
        }

        /// <summary>
        /// selectedProcedure must not be null, because its Qualifier is read without a check.
        /// </summary>
        internal static void ShowManipulationMenuStrip(Point location, SharedProcedureBase selectedProcedure)
        {
            if (manipulationMenuStrip == null)
            {
                // Created once and reused for every request.
                manipulationMenuStrip = new ContextMenuStrip();
                var item = manipulationMenuStrip.Items.Add(Resources.ContextMenu_Manipulation);
                item.Click += new EventHandler(manipulationItem_Click);
            }

            // Read later by the click handler. A null factory makes the menu item do nothing.
            selectedFactory = SharedProcedureBase.AvailableProcedures.GetFactoryForProcedure(selectedProcedure.Qualifier);
            // The menu is reused, so only selectedFactory changes between calls and decides what
            // the single entry does.
            manipulationMenuStrip.Show(location);
        }

        /// <summary>
        /// Runs on the thread that showed the menu, not on the window's thread; it only gathers
        /// qualifiers and leaves the list changes to AddItems.
        /// </summary>
        static void manipulationItem_Click(object sender, EventArgs e)
        {
            if (selectedFactory != null)
            {
                EnsureCreated();
                IEnumerable<Qualifier> qualifiers;
                // A creator component lists its qualifiers directly; any other factory has them
                // read from a file beside its assembly.
                if (selectedFactory as SharedProcedureCreatorComponent != null)
                    qualifiers = ((SharedProcedureCreatorComponent)selectedFactory).QualifierReferences;
                else
                {
                    // Path.ChangeExtension keeps the folder and base name, so an assembly file
                    // named Proc.dll leads to Proc.extension in the same folder.
                    var extensionLoader = ExtensionLoader.Create(Path.ChangeExtension(selectedFactory.GetType().Assembly.Location, ".extension"));
                    // Only instrument and service routine references are requested, so fault codes
                    // never come in through this menu.
                    var referenceCollection = QualifierReferences.GetQualifierReferences(extensionLoader.Source, QualifierTypes.Instrument | QualifierTypes.ServiceRoutine);
                    
                    // List qualifiers become Service qualifiers with the same controller and name.
                    qualifiers = referenceCollection.Select(qualifierRef => new {qualifierRef, qualifier = qualifierRef.Qualifier})
                                                    .Select(c => (c.qualifier.Type == QualifierTypes.ServiceRoutine) 
                                                                        ? new Qualifier(QualifierTypes.ServiceRoutine, c.qualifier.Ecu, c.qualifier.Name)
                                                                        : c.qualifier);
                }

                // The query is lazy, so DataItem.CreateMultiple runs only when DeferredAddItems
                // walks it on the window's thread; one qualifier can give one item per matching
                // channel.
                globalInstance.AddItems(from sq in qualifiers
                                        from di in DataItem.CreateMultiple(sq, SapiManager.GlobalInstance.Sapi.Channels)
                                        select di);
            }
        }

        /// <summary>
        /// Uses the same factory lookup as ShowManipulationMenuStrip, so when this returns true the
        /// menu entry has a factory to act on.
        /// </summary>
        public static bool CanManipulate(SharedProcedureBase sharedProcedure)
        {
            return ApplicationInformation.CanManipulateDeviceResponses && 
                sharedProcedure != null && SharedProcedureBase.AvailableProcedures.GetFactoryForProcedure(sharedProcedure.Qualifier) != null;
        }

        /// <summary>
        /// The window runs its own message loop on a separate thread, so the caller's thread is
        /// never blocked by it. WaitOne has no timeout: the caller stays blocked until OnLoad sets
        /// the event.
        /// </summary>
        private static void EnsureCreated()
        {
            if (globalInstance == null)
            {
                // The event is handed to the new form, which keeps it and disposes it.
                var evt = new ManualResetEvent(false);
                var thread = new Thread(ManipulationFormThreadFunc);
                thread.Start(evt);
                evt.WaitOne();
            }
        }

        /// <summary>
        /// ShowDialog runs a message loop on this thread until the window closes, which keeps the
        /// thread alive for as long as the window exists.
        /// </summary>
        static void ManipulationFormThreadFunc(object formStartedEvent)
        {
            globalInstance = new ManipulationForm(formStartedEvent as ManualResetEvent);
            globalInstance.ShowDialog();
            // Cleared only after ShowDialog returns, so the next request creates a new thread and
            // window.
            globalInstance = null;
        }

        void AddItems(IEnumerable<DataItem> dataItems)
        {
            // This may be called from another thread. Every change to the list must run on the
            // form's own thread, so it is queued there.
            BeginInvoke(new Action<IEnumerable<DataItem>>(DeferredAddItems), dataItems);
        }

        void DeferredAddItems(IEnumerable<DataItem> dataItems)
        {
            // This query is lazy and runs once per element as the loop advances. Each GetItem
            // therefore also sees items added earlier in the same batch, so duplicates within the
            // batch are skipped too.
            var missingItems = from di in dataItems
                               where GetItem(di) == null
                               select di;
            foreach (var dataItem in missingItems)
            {
                AddItem(dataItem);
            }
        }

        /// <summary>
        /// Queued like AddItems, since callers are on other threads.
        /// </summary>
        void SelectItem(DataItem dataItem)
        {
            BeginInvoke(new Action<DataItem>(DeferredSelectItem), dataItem);
        }

        void DeferredSelectItem(DataItem dataItem)
        {
            var item = GetItem(dataItem);
            // A null item is found nowhere, and AddItem returns null for it, so nothing gets
            // selected.
            if (item == null)
                item = AddItem(dataItem);
            if (item != null)
                item.Selected = true;
        }

        ListViewExGroupItem AddItem(Qualifier qualifier)
        {
            // DataItem.Create may return null, which AddItem then ignores. OnLoad and the Add
            // button use this overload.
            return AddItem(DataItem.Create(qualifier, SapiManager.GlobalInstance.ActiveChannels));
        }

        /// <summary>
        /// Returns the new entry row, or null when there is no data item.
        /// </summary>
        ListViewExGroupItem AddItem(DataItem dataItem)
        {
            if (dataItem != null)
            {
                // Groups are found by Channel reference, so each controller has one group.
                var group = (from i in listViewExContent.Items.OfType<ListViewExGroupItem>()
                             where i.Tag == dataItem.Channel
                             select i).FirstOrDefault();
                if (group == null)
                {
                    // The group row shows the controller name and is tagged with the Channel
                    // itself; Disconnect and OnFormClosing find groups by this tag.
                    group = new ListViewExGroupItem(dataItem.Channel.Ecu.Name) { Tag = dataItem.Channel };
                    listViewExContent.Items.Add(group);
                }
                var item = new ListViewExGroupItem(dataItem.Name);
                // The second column is the value column, the only one the list lets the user edit,
                // and it starts with the item's current value as text.
                item.SubItems.Add(dataItem.ValueAsString(dataItem.Value));
                item.SubItems.Add(dataItem.Units);
                // The tag is what GetItem, GetPresentation and GetFaultCode read back from the
                // row.
                item.Tag = dataItem;
                group.Add(item);
                return item;
            }
            return null;
        }

        /// <summary>
        /// Matches on Qualifier alone, which holds the controller's name as well as the item name.
        /// </summary>
        ListViewExGroupItem GetItem(DataItem dataItem)
        {
            // The type test skips group rows, whose tag is a Channel, so only entry rows can
            // match.
            return (from i in listViewExContent.Items.OfType<ListViewExGroupItem>()
                    where i.Tag is DataItem
                    where dataItem != null && ((DataItem)i.Tag).Qualifier == dataItem.Qualifier
                    select i).FirstOrDefault();

        }

        /// <summary>
        /// Builds the tree shown by the Add dialog: one node per active channel with Instruments,
        /// Services and, for channels that are not roll-call, Fault Codes.
        /// </summary>
        static QualifierTreeItem GetBaseTree()
        {
            QualifierTreeItem root = new QualifierTreeItem(String.Empty);
            foreach (var channel in SapiManager.GlobalInstance.ActiveChannels)
            {
                var baseItem = new QualifierTreeItem(channel.Ecu.Name);
                var instruments = new QualifierTreeItem("Instruments");
                foreach (var instrument in channel.Instruments)
                {
                    instruments.AddQualifier(instrument.Name, new Qualifier(QualifierTypes.Instrument, channel.Ecu.Name, instrument.Qualifier));
                }
                baseItem.Add(instruments);

                var services = new QualifierTreeItem("Services");
                // Only services with exactly one output are offered, because GetPresentation
                // always takes the first output of a service.
                foreach (var service in from s in channel.Services
                                        where s.OutputValues != null && s.OutputValues.Count == 1
                                        select s)
                {
                    services.AddQualifier(service.Name, new Qualifier(QualifierTypes.ServiceRoutine, channel.Ecu.Name, service.Qualifier));
                }
                baseItem.Add(services);

                // Roll-call channels get no fault code branch, so their fault codes cannot be
                // picked here.
                if (!channel.IsRollCall)
                {
                    var faults = new QualifierTreeItem("Fault Codes");
                    foreach (var fault in channel.FaultCodes)
                    {
                        faults.AddQualifier(fault.Name, new Qualifier(QualifierTypes.FaultCode, channel.Ecu.Name, fault.Qualifier));
                    }
                    baseItem.Add(faults);
                }

                root.Add(baseItem);
            }
            return root;
        }

        /// <summary>
        /// Returns what carries the override value for an entry row: the instrument itself, or the
        /// first output of a service; null for group rows and fault codes.
        /// </summary>
        static Presentation GetPresentation(ListViewExGroupItem item)
        {
            var dataItem = item.Tag as DataItem;
            if (dataItem is InstrumentDataItem)
                return dataItem.Channel.Instruments[dataItem.Qualifier.Name];
            if (dataItem is ServiceOutputDataItem)
                return dataItem.Channel.Services[dataItem.Qualifier.Name].OutputValues[0];
            return null;
        }

        /// <summary>
        /// Returns the fault code behind an entry row, or null for any other row.
        /// </summary>
        static FaultCode GetFaultCode(ListViewExGroupItem item)
        {
            var fcdi = item.Tag as FaultCodeDataItem;
            if (fcdi != null)
                return fcdi.Channel.FaultCodes[fcdi.Qualifier.Name];
            return null;
        }

        /// <summary>
        /// The row must be an entry row, since its Parent group is used without a check.
        /// </summary>
        void RemoveParent(ListViewExGroupItem item)
        {
            var grp = item.Parent;
            grp.Remove(item);
            // A controller group is kept only while it has entries.
            if (!grp.Children.OfType<ListViewExGroupItem>().Any())
                listViewExContent.Items.Remove(grp);
        }

        /// <summary>
        /// Group rows are tagged with a Channel, so they have neither a presentation nor a fault
        /// code. Their children are removed one by one, over a copy, and the last one also removes
        /// the group.
        /// </summary>
        void RemoveItem(ListViewExGroupItem item)
        {
            var presentation = GetPresentation(item);
            if (presentation != null)
            {
                // The override is cleared on the device side before the row disappears.
                presentation.ManipulatedValue = null;
                RemoveParent(item);
            }
            else
            {
                var fc = GetFaultCode(item);
                if (fc != null)
                {
                    // Fault codes clear their override with their own method instead of a null
                    // value.
                    fc.ClearManipulation();
                    RemoveParent(item);
                }
                else
                    foreach (var subItem in item.Children.OfType<ListViewExGroupItem>().ToList())
                        RemoveItem(subItem);
            }
        }

        /// <summary>
        /// Runs on the window's thread, and reads Form.ActiveForm there, so an active form must
        /// exist when the window is created.
        /// </summary>
        ManipulationForm(ManualResetEvent formStartedEvent)
        {
            this.formStartedEvent = formStartedEvent;
            this.Font = SystemFonts.MessageBoxFont;
            InitializeComponent();
            // Detached again in OnFormClosing.
            SapiManager.GlobalInstance.Sapi.Channels.DisconnectCompleteEvent += new DisconnectCompleteEventHandler(Channels_DisconnectCompleteEvent);
            // Prefers the active form's owner, so that a dialog active at this moment does not
            // become the form this window closes with.
            mainForm = Form.ActiveForm.Owner != null ? Form.ActiveForm.Owner : Form.ActiveForm;
            // Also detached in OnFormClosing, so the main form holds no handler after this window
            // closes.
            mainForm.FormClosing += mainForm_FormClosing;
        }

        private void mainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This runs on the main form's thread, so Close is queued to this form's thread.
            // Closing clears every override.
            BeginInvoke(new Action(Close));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Lists overrides already present on the active channels so they can be seen and
            // cleared here.
            foreach (var channel in SapiManager.GlobalInstance.ActiveChannels)
            {
                foreach (var item in from instrument in channel.Instruments
                                     where instrument.ManipulatedValue != null
                                     select instrument)
                    AddItem(new Qualifier(QualifierTypes.Instrument, channel.Ecu.Name, item.Qualifier));

                // A service counts as overridden when any of its outputs has a value set.
                foreach (var item in from service in channel.Services
                                     where service.OutputValues != null && service.OutputValues.Any(ov => ov.ManipulatedValue != null)
                                     select service)
                    AddItem(new Qualifier(QualifierTypes.ServiceRoutine, channel.Ecu.Name, item.Qualifier));

                foreach (var item in from faultCode in channel.FaultCodes
                                     where faultCode.ManipulatedValue != null
                                     select faultCode)
                    AddItem(new Qualifier(QualifierTypes.FaultCode, channel.Ecu.Name, item.Qualifier));
            }

            // Half, three tenths and a fifth of the width left after a vertical scroll bar.
            // Example: client width 417 with a 17 pixel scroll bar leaves 400, giving 200, 120 and
            // 80; integer division can leave a few pixels unused.
            var effectiveWidth = listViewExContent.ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            columnHeaderQualifier.Width = (effectiveWidth * 5) / 10;
            columnHeaderValue.Width = (effectiveWidth * 3) / 10;
            columnHeaderUnits.Width = (effectiveWidth * 2) / 10;
            // This must stay the last step of OnLoad. EnsureCreated waits for it, and only after
            // it may callers use globalInstance and BeginInvoke on the window handle.
            formStartedEvent.Set();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // All overrides are cleared before the handlers are detached. ToList takes a copy
            // because RemoveItem removes groups from the collection being walked.
            foreach (var channel in listViewExContent.Items.OfType<ListViewExGroupItem>().Where(lvi => lvi.Tag is Channel).ToList())
            {
                RemoveItem(channel);
            }
            // After this, disconnects no longer queue work for this window.
            SapiManager.GlobalInstance.Sapi.Channels.DisconnectCompleteEvent -= Channels_DisconnectCompleteEvent;
            mainForm.FormClosing -= mainForm_FormClosing;
            base.OnFormClosing(e);
        }

        void Channels_DisconnectCompleteEvent(object sender, EventArgs e)
        {
            // The sender is the disconnected channel. Its group and overrides are removed on the
            // form's thread.
            BeginInvoke(new Action<Channel>(Disconnect), sender as Channel);
        }

        /// <summary>
        /// Looks the group up by Channel reference; a channel without a group, or a null sender,
        /// matches nothing and nothing changes.
        /// </summary>
        private void Disconnect(Channel channel)
        {
            var lvige = (from i in listViewExContent.Items.OfType<ListViewExGroupItem>()
                         where i.Tag == channel
                         select i).FirstOrDefault();
            if (lvige != null)
                RemoveItem(lvige);
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // With one group row selected, this removes every entry of that controller.
            if (listViewExContent.SelectedItems.Count == 1)
                RemoveItem(listViewExContent.SelectedItems[0] as ListViewExGroupItem);
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            var form = new QualifierEditorForm(GetBaseTree());
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                if (form.Qualifier.HasValue)
                {
                    AddItem(form.Qualifier.Value);
                }
            }
        }

        private void listViewExContent_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the button state in line with the single-selection rule of buttonRemove_Click.
            buttonRemove.Enabled = listViewExContent.SelectedItems.Count == 1;
        }

        /// <summary>
        /// Picks the editor for the value cell: a list of choice names for presentations with
        /// choices, a list of status entries for fault codes, and otherwise no edit control is
        /// assigned here.
        /// </summary>
        private void listViewExContent_BeforeItemEdit(object sender, ListViewExEditEventArgs e)
        {
            var item = ((ListViewExGroupItem)listViewExContent.Items[e.Item]);
            var presentation = GetPresentation(item);
            if (presentation != null && presentation.Choices != null && presentation.Choices.Count > 0)
            {
                // The cell's current text is passed so the matching choice is preselected.
                e.EditControl = CreateCombo(from c in presentation.Choices select c.Name, item.SubItems[1].Text);
            }
            else
            {
                var faultCode = GetFaultCode(item);
                if (faultCode != null)
                {
                    var options = new List<FaultCodeComboEntry>();
                    // The channel's support for pending faults decides which of the two entry sets
                    // is offered.
                    var obdMode = SapiManager.SupportsPendingFaults(faultCode.Channel);
                    // OBD-capable channels get all 64 combinations of six status bits; other
                    // channels get only 2, active or not.
                    for (int statusBits = 0; statusBits < 1 << (obdMode ? 6 : 1); statusBits++)
                        options.Add(new FaultCodeComboEntry(obdMode, statusBits));
                    // Different bit combinations can produce the same display text, so entries are
                    // made unique by text.
                    e.EditControl = CreateCombo(options.DistinctBy(entry => entry.ToString()), item.SubItems[1].Text);
                }
            }
        }

        /// <summary>
        /// Measures every entry's text to size the drop-down and preselects the entry whose text
        /// equals currentSelection.
        /// </summary>
        static ComboBox CreateCombo(IEnumerable<object> items, string currentSelection)
        {
            var combo = new ComboBox();
            var maxWidth = 0;

            var graphics = combo.CreateGraphics();
            foreach (var item in items)
            {
                var text = item.ToString();
                var size = graphics.MeasureString(text, combo.Font);
                // The width is truncated to whole pixels, so a measured 87.6 is stored as 87.
                if (size.Width > maxWidth)
                    maxWidth = (int)size.Width;
                combo.Items.Add(item);
                // Preselects the entry whose text matches the cell's current text.
                if (text == currentSelection)
                    combo.Text = text;
            }
            graphics.Dispose();
            // Wide enough for the longest measured entry.
            combo.DropDownWidth = maxWidth;
            // DropDownList lets the user pick only listed entries, not type free text.
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            return combo;
        }

        /// <summary>
        /// Turns the edited cell into an override: a chosen entry for choice lists, parsed text
        /// otherwise, or a fault status for fault codes.
        /// </summary>
        private void listViewExContent_AfterItemEdit(object sender, ListViewExEditEventArgs e)
        {
            var item = ((ListViewExGroupItem)listViewExContent.Items[e.Item]);
            object newValue = null;
            var presentation = GetPresentation(item);
            if (presentation != null)
            {
                var combo = e.EditControl as ComboBox;
                // The index maps straight to Choices, because CreateCombo added the choice names
                // in the same order.
                if (combo != null && combo.SelectedIndex != -1)
                    newValue = presentation.Choices[combo.SelectedIndex];
                else
                {
                    try
                    {
                        // With a unit conversion, the text is read as a number in the current
                        // culture and turned back through ReverseConvert; for example, in a
                        // culture with a comma as decimal mark, "1,5" parses as 1.5.
                        var conversion = Converter.GlobalInstance.GetConversion(presentation.Units);
                        if (conversion != null)
                            newValue = conversion.ReverseConvert(Double.Parse(e.ValueAsText, CultureInfo.CurrentCulture));
                        else if (presentation.Type != null)
                            newValue = Convert.ChangeType(e.ValueAsText, presentation.Type, CultureInfo.CurrentCulture);
                        else
                            newValue = e.ValueAsText;
                    }
                    catch (InvalidCastException ex)
                    {
                        // Each failure shows its message in an error box, laid out right to left
                        // when the form is, and leaves newValue null.
                        MessageBox.Show(ex.Message, ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RightAlign|MessageBoxOptions.RtlReading : 0);
                    }
                    catch (ArgumentException ex)
                    {
                        MessageBox.Show(ex.Message, ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : 0);
                    }
                    catch (FormatException ex)
                    {
                        MessageBox.Show(ex.Message, ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : 0);
                    }
                    catch (OverflowException ex)
                    {
                        MessageBox.Show(ex.Message, ApplicationInformation.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, ControlHelpers.IsRightToLeft(this) ? MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading : 0);
                    }
                }
                // A null value here means parsing failed and an error was shown, so the edit is
                // cancelled and the cell keeps its old text.
                if (newValue != null)
                    presentation.ManipulatedValue = newValue;
                else
                    e.Cancel = true;
            }
            else
            {
                var faultCode = GetFaultCode(item);
                if (faultCode != null)
                {
                    // An edit ending without a selected entry leaves the fault code as it was.
                    var combo = e.EditControl as ComboBox;
                    // A fault code status is applied only when an entry was actually selected.
                    if (combo != null && combo.SelectedItem != null)
                        ((FaultCodeComboEntry)combo.SelectedItem).Apply(faultCode);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form owns the start event handed over by EnsureCreated.
                formStartedEvent.Dispose();

                if (components != null)
                    components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// One combination of fault code status values, built from a bit pattern; its text is shown
        /// in the list and used to drop repeats, and Apply writes it to a fault code.
        /// </summary>
        private class FaultCodeComboEntry
        {
            readonly bool obd;
            readonly ActiveStatus active;
            readonly StoredStatus stored;
            readonly PendingStatus pending;
            readonly MilStatus mil;
            readonly TestFailedSinceLastClearStatus testFailedSinceLastClear;
            readonly ReadFunctions functions;

            /// <summary>
            /// Each status is read from its own bit, bit 0 for active up to bit 5 for the read
            /// functions, which are offset by one. Without OBD only bit 0 varies and the others
            /// keep their cleared value.
            /// </summary>
            public FaultCodeComboEntry(bool obd, int statusBits)
            {
                this.obd = obd;
                this.active = (ActiveStatus)(statusBits & (int)ActiveStatus.Active);
                this.stored = (StoredStatus)((statusBits >> 1) & (int)StoredStatus.Stored);
                this.pending = (PendingStatus)((statusBits >> 2) & (int)PendingStatus.Pending);
                this.mil = (MilStatus)((statusBits >> 3) & (int)MilStatus.MilOn);
                this.testFailedSinceLastClear = (TestFailedSinceLastClearStatus)((statusBits >> 4) & (int)TestFailedSinceLastClearStatus.TestFailedSinceLastClear);
                // For statusBits 43, binary 101011, the shifted values are 43, 21, 10, 5, 2 and 1;
                // each is then masked with its enum value, and the read functions get one added
                // after masking.
                this.functions = (ReadFunctions)(((statusBits >> 5) & (int)ReadFunctions.OBDFunctions) + 1);
            }

            public override string ToString()
            {
                // Without OBD only the active status is shown, matching the single varying bit.
                return obd
                    ? active.GetFaultCodeStatusString(stored, pending, mil, testFailedSinceLastClear, functions, true)
                    : active.ToDisplayString();
            }

            public void Apply(FaultCode target)
            {
                // Writes all six status values to the fault code in one call.
                target.Manipulate(active, stored, pending, mil, testFailedSinceLastClear, functions);
            }
        }

        /// <summary>
        /// Column 1 is made the only editable column, which is why the edit handlers read and write
        /// SubItems[1]; the window stays on top and is absent from the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManipulationForm));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.listViewExContent = new EvroRia.Windows.Forms.ListViewEx();
            this.columnHeaderQualifier = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderUnits = new System.Windows.Forms.ColumnHeader();
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.listViewExContent)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.buttonAdd, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.buttonRemove, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.listViewExContent, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // listViewExContent
            // 
            this.listViewExContent.AllowItemEdit = true;
            this.listViewExContent.CanDelete = false;
            this.listViewExContent.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderQualifier,
            this.columnHeaderValue,
            this.columnHeaderUnits});
            this.tableLayoutPanel.SetColumnSpan(this.listViewExContent, 4);
            resources.ApplyResources(this.listViewExContent, "listViewExContent");
            this.listViewExContent.EditableColumn = 1;
            this.listViewExContent.GridLines = true;
            this.listViewExContent.Name = "listViewExContent";
            this.listViewExContent.UseCompatibleStateImageBehavior = false;
            this.listViewExContent.BeforeItemEdit += new System.EventHandler<EvroRia.Windows.Forms.ListViewExEditEventArgs>(this.listViewExContent_BeforeItemEdit);
            this.listViewExContent.AfterItemEdit += new System.EventHandler<EvroRia.Windows.Forms.ListViewExEditEventArgs>(this.listViewExContent_AfterItemEdit);
            this.listViewExContent.SelectedIndexChanged += new System.EventHandler(this.listViewExContent_SelectedIndexChanged);
            // 
            // columnHeaderQualifier
            // 
            resources.ApplyResources(this.columnHeaderQualifier, "columnHeaderQualifier");
            // 
            // columnHeaderValue
            // 
            resources.ApplyResources(this.columnHeaderValue, "columnHeaderValue");
            // 
            // columnHeaderUnits
            // 
            resources.ApplyResources(this.columnHeaderUnits, "columnHeaderUnits");
            // 
            // ManipulationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ManipulationForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.tableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.listViewExContent)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
