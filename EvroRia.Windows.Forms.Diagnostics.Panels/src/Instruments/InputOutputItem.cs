using System;
using System.Globalization;
using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments.Properties;
using SapiLayer1;

namespace EvroRia.Windows.Forms.Diagnostics.Panels.Instruments
{
    /// <summary>
    /// One input/output of a device in the input/output control list: its name, the value read back (actual),
    /// the commanded value, units and the status of the last read, write or stop, which go through its
    /// IOItemInformation's services for its address choice.
    /// </summary>
    public class InputOutputItem : ListViewExGroupItem
    {
        private const int ActualColumn = 1;
        private const int CommandedColumn = 2;
        private const int UnitsColumn = 3;
        private const int StatusColumn = 4;

        private readonly ListViewEx listView;
        private readonly IOItemInformation ioItemInformation;
        private readonly Choice address;

        public InputOutputItem(ListViewEx listView, IOItemInformation ioItemInformation, Choice address, string commandedValue)
            : base(new[] { string.Format(CultureInfo.CurrentCulture, Resources.InputOutputItem_NameFormat, address.Name), string.Empty, commandedValue, string.Empty, string.Empty })
        {
            this.listView = listView;
            this.ioItemInformation = ioItemInformation;
            this.address = address;
            Tag = address;

            ioItemInformation.AddReadItemCompleteDelegate(address, OnReadComplete);
            ioItemInformation.AddWriteItemCompleteDelegate(address, OnWriteComplete);
            ioItemInformation.AddStopItemCompleteDelegate(address, OnStopComplete);

            Read();
        }

        public IOItemInformation IOItemInformation
        {
            get { return ioItemInformation; }
        }

        /// <summary>
        /// The value last read back from the device, null before a read succeeded.
        /// </summary>
        public object ValueRead { get; private set; }

        public void Read()
        {
            SetStatus(Resources.InputOutputItemStatus_ReadingValue);
            ioItemInformation.ReadValue(address);
        }

        public void WriteTo(bool state, double controlTimeSeconds)
        {
            SetStatus(Resources.InputOutputItemStatus_WritingValue);
            ioItemInformation.WriteTo(address, state, controlTimeSeconds);
        }

        public void WriteTo(float state, double controlTimeSeconds)
        {
            SetStatus(Resources.InputOutputItemStatus_WritingValue);
            ioItemInformation.WriteTo(address, state, controlTimeSeconds);
        }

        public void Stop()
        {
            SetStatus(Resources.InputOutputItemStatus_Stopping);
            ioItemInformation.Stop(address);
        }

        private void OnReadComplete(object sender, ReadResultEventArgs e)
        {
            Invoke(() =>
            {
                if (e.Succeeded)
                {
                    ValueRead = e.ReadValue;
                    SubItems[ActualColumn].Text = e.ReadValue == null ? string.Empty : e.ReadValue.ToString();
                    SubItems[UnitsColumn].Text = e.Units ?? string.Empty;
                    SetStatus(Resources.InputOutputItemStatus_ReadSucceeded);
                }
                else
                {
                    SetStatus(string.Format(CultureInfo.CurrentCulture, Resources.InputOutputItemStatusFormat_ReadFailed, e.Exception.Message));
                }
            });
        }

        private void OnWriteComplete(object sender, ResultEventArgs e)
        {
            OnControlComplete(e, Resources.InputOutputItemStatus_WriteSucceeded, Resources.InputOutputItemStatusFormat_WriteFailed);
        }

        private void OnStopComplete(object sender, ResultEventArgs e)
        {
            OnControlComplete(e, Resources.InputOutputItemStatus_StopSucceeded, Resources.InputOutputItemStatusFormat_StopFailed);
        }

        /// <summary>
        /// A write or stop that succeeded is followed by a read, so that the actual value shows what the device now holds.
        /// </summary>
        private void OnControlComplete(ResultEventArgs e, string succeeded, string failedFormat)
        {
            Invoke(() =>
            {
                if (e.Succeeded)
                {
                    Read();
                }

                SetStatus(e.Succeeded ? succeeded : string.Format(CultureInfo.CurrentCulture, failedFormat, e.Exception.Message));
            });
        }

        private void SetStatus(string status)
        {
            SubItems[StatusColumn].Text = status;
        }

        /// <summary>
        /// Services complete on the channel's thread; the list is changed on its own.
        /// </summary>
        private void Invoke(Action action)
        {
            if (listView.IsHandleCreated && listView.InvokeRequired)
            {
                listView.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
