using System;
using SapiLayer1;

namespace EvroRia.Common
{
    /// <summary>
    /// Read-only data item backed by an ECU information value. An enumerated info gives the choice
    /// its value names, any other info its text; the info has no units, limits or precision.
    /// </summary>
    public sealed class EcuInfoDataItem : DataItem
    {
        private EcuInfo ecuInfo;

        public EcuInfoDataItem(EcuInfo ecuInfo, Qualifier qualifier)
            : base(qualifier)
        {
            this.ecuInfo = ecuInfo;
            // Removed again in Dispose; each read of the info raises an update on this item.
            this.ecuInfo.EcuInfoUpdateEvent += new EcuInfoUpdateEventHandler(OnEcuInfoUpdateEvent);
            Init();
        }

        private void OnEcuInfoUpdateEvent(object sender, ResultEventArgs e)
        {
            OnUpdateEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ecuInfo.EcuInfoUpdateEvent -= new EcuInfoUpdateEventHandler(OnEcuInfoUpdateEvent);
            }

            base.Dispose(disposing);
        }

        public override Type DataType
        {
            get { return ecuInfo.Choices.Count > 0 ? typeof(Choice) : typeof(string); }
        }

        public override string RawUnits
        {
            get { return string.Empty; }
        }

        public override object RawValue
        {
            get
            {
                // A value that names no choice is given as it was read.
                if (ecuInfo.Value != null && ecuInfo.Choices.Count > 0)
                {
                    return (object)ecuInfo.Choices[ecuInfo.Value] ?? ecuInfo.Value;
                }

                return ecuInfo.Value;
            }
            set
            {
                throw new InvalidOperationException("ECU information is read only");
            }
        }

        public override Channel Channel
        {
            get { return ecuInfo.Channel; }
        }

        public override object Max
        {
            get { return null; }
        }

        public override object Min
        {
            get { return null; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override string Name
        {
            get { return ecuInfo.Name; }
        }

        public override string ShortName
        {
            get { return ecuInfo.Name; }
        }

        public override string Description
        {
            get { return string.Empty; }
        }

        protected override object RawPrecision
        {
            get { return null; }
        }

        public override ChoiceCollection Choices
        {
            get { return ecuInfo.Choices; }
        }
    }
}
