/*
 * Adapts one output value of a diagnostic service to the DataItem interface as a read-only item.
 * Type, units, range, precision, choices and description come from the output value, while name,
 * short name and channel come from the service that owns it. Each completion of that service is
 * forwarded as an update event.
 */
using SapiLayer1;
namespace EvroRia.Common
{
    public sealed class ServiceOutputDataItem : DataItem
    {
        private ServiceOutputValue serviceOutput = null;

        public ServiceOutputDataItem(ServiceOutputValue serviceOutput, Qualifier qualifier)
            : base(qualifier)
        {
            this.serviceOutput = serviceOutput;
            // Through this handler the service holds a reference to the item until Dispose
            // detaches it.
            this.serviceOutput.Service.ServiceCompleteEvent += new ServiceCompleteEventHandler(service_ServiceCompleteEvent);
            Init();
        }

        private void service_ServiceCompleteEvent(object sender, ResultEventArgs e)
        {
            OnUpdateEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A new delegate with the same target and method compares equal to the one added
                // in the constructor, so this removes that subscription.
                serviceOutput.Service.ServiceCompleteEvent -= new ServiceCompleteEventHandler(service_ServiceCompleteEvent);
            }

            base.Dispose(disposing);
        }

        public override System.Type DataType
        {
            get { return this.serviceOutput.Type; }
        }


        public override string RawUnits
        {
            get { return this.serviceOutput.Units; }
        }

        public override object RawValue
        {
            get
            {
                return this.serviceOutput.Value;
            }
            set
            {
                // Writes are refused; IsReadOnly reports true to match.
                throw new System.InvalidOperationException("Service outputs are read only");
            }
        }

        public override Channel Channel
        {
            get { return this.serviceOutput.Service.Channel; }
        }


        public override object Max
        {
            get { return this.serviceOutput.Max; }
        }

        public override object Min
        {
            get { return this.serviceOutput.Min; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override string Name
        {
            get { return this.serviceOutput.Service.Name; }
        }

        public override string ShortName
        {
            get { return this.serviceOutput.Service.ShortName; }
        }

        public override string Description
        {
            get { return this.serviceOutput.Description; }
        }

        protected override object RawPrecision
        {
            get { return this.serviceOutput.Precision; }
        }

        public override ChoiceCollection Choices
        {
            get { return this.serviceOutput.Choices; }
        }
    }
}
