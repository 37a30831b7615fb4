/*
 * Reads the engine serial number from the active channels and checks whether it falls in any
 * configured range. ReadChannelSerialNumber takes the first non-empty serial number and stores the
 * check in CurrentResult. It raises DataUpdated so listeners can show both values, then enables
 * Next with Yes or No. Nothing happens when there are no active channels.
 */
namespace EvroRia.Adr.SerialNumberCondition
{
    using System;
    using SapiLayer1;

    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        private string currentEngineSerialNumber;
        private bool currentResult;

        public string CurrentEngineSerialNumber
        {
            get
            {
                return currentEngineSerialNumber;
            }
        }

        public bool CurrentResult
        {
            get
            {
                return currentResult;
            }
        }

        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
        }

        public void ReadChannelSerialNumber()
        {
            if (Connections.ActiveChannels != null)
            {
                // If every channel returns an empty value, the field keeps whatever the last
                // channel returned, and the check then fails. If the collection is empty, the
                // field keeps its earlier value.
                foreach (Channel chan in Connections.ActiveChannels)
                {
                    currentEngineSerialNumber = Common.SapiManager.GetEngineSerialNumber(chan);
                    if (!string.IsNullOrEmpty(currentEngineSerialNumber))
                    {
                        break;
                    }
                }

                currentResult = CheckEngineSerialNumber(currentEngineSerialNumber);
                // DataUpdated is raised before Next is enabled, so listeners see the new values
                // first. No event arguments are passed.
                OnDataUpdated(this, null);

                if (CurrentResult)
                {
                    OnEnableNext(StatementResult.Yes);
                }
                else
                {
                    OnEnableNext(StatementResult.No);
                }

            }
        }

        /// <summary>
        /// Range Property is a Collection of serial number ranges. For QA flash this list is populated the .ADR file
        /// with serials numbers for instance <No....Yes> tag pair.
        /// </summary>
        /// <param name="serialNumber"> This is a 15 digit number </param>
        /// <returns>A boolean value indicating whether check succeeded or failed</returns>
        private bool CheckEngineSerialNumber(string serialNumber)
        {
            bool lowResult = false;
            bool highResult = false;

            if (!string.IsNullOrEmpty(serialNumber))
            {
                // Only the last seven characters are compared, as an integer, so "ABCDEFGH1234567"
                // gives 1234567. A serial shorter than seven characters or with non-digits at the
                // end makes this call throw.
                int serialNumberToCompare = Int32.Parse(serialNumber.Substring(serialNumber.Length - 7, 7), System.Globalization.CultureInfo.InvariantCulture);

                // Ranges are tried in order, and the first one that holds returns true.
                foreach (Range serialNumberRange in Properties.RangeElements)
                {
                    // A missing bound is open on that side.
                    if (serialNumberRange.Low == null)
                    {
                        lowResult = true;
                    }
                    else
                    {
                        // A bound whose length differs from the serial number skips the whole
                        // range. Since the lengths are equal, the seven-character substring below
                        // always fits.
                        if (serialNumberRange.Low.Length != serialNumber.Length)
                        {
                            continue;
                        }
                        int lowNum = 0;

                        // A bound that does not end in seven parsable digits throws, instead of
                        // skipping the range.
                        if (!Int32.TryParse(serialNumberRange.Low.Substring(serialNumberRange.Low.Length - 7, 7), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out lowNum))
                        {
                            throw new InvalidAdfException("Invalid range specified for engine serial number.");
                        }
                        // Both bounds are inclusive. For example, Low ending 1200000 and High
                        // ending 1300000 accept a serial ending 1234567.
                        lowResult = lowNum <= serialNumberToCompare ? true : false;
                    }

                    if (serialNumberRange.High == null)
                    {
                        highResult = true;
                    }
                    else
                    {
                        if (serialNumberRange.High.Length != serialNumber.Length)
                        {
                            continue;
                        }
                        int highNum = 0;

                        if (!Int32.TryParse(serialNumberRange.High.Substring(serialNumberRange.High.Length - 7, 7), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out highNum))
                        {
                            throw new InvalidAdfException("Invalid range specified for engine serial number.");
                        }
                        highResult = serialNumberToCompare <= highNum ? true : false;
                    }

                    if (lowResult && highResult)
                    {
                        return true;
                    }
                }
            }
            // A null or empty serial number, or one that matches no range, gives false.
            return false;
        }
    }
}
