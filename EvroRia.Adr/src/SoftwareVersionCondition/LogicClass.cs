namespace EvroRia.Adr.SoftwareVersionCondition
{
    using System;

    internal sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        /// <summary>
        /// ECU info key holding the software version string.
        /// </summary>
        private const string SoftwareVersion = "CO_SoftwareVersion";
        private string ecuVersion;
        private bool currentResult;

        public string EcuVersion
        {
            get
            {
                return ecuVersion;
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

        public void ReadAndCheckEcuVersion()
        {
            // If several channels have the ECU name, the last one wins. If none has it, ecuVersion
            // keeps its earlier value.
            foreach (SapiLayer1.Channel channel in Common.SapiManager.GlobalInstance.ActiveChannels)
            {
                if (string.Equals(channel.Ecu.Name, Properties.EcuName))
                {
                    ecuVersion = channel.EcuInfos[LogicClass.SoftwareVersion].Value;
                }
            }

            // Result and DataUpdated come before Next, so the view shows the version and result
            // the branch was decided on.
            currentResult = CheckSoftwareVersion();
            OnDataUpdated(this, null);
            if (currentResult)
            {
                OnEnableNext(StatementResult.Yes);
            }
            else
            {
                OnEnableNext(StatementResult.No);
            }
        }

        /// <summary>
        /// This function verifies the version number is in the list of valid version numbers.
        /// The range is defined by a <low>...<high> tag pair. Either high or low can be specified alone
        /// and be open-ended.
        /// </summary>
        /// <returns>True if the EcuVersion number is in the valid range, otherwise False</returns>
        private bool CheckSoftwareVersion()
        {
            int lowCompare = 0;
            int highCompare = 0;
            bool found = false;
            if (EcuVersion == null)
            {
                return false;
            }

            // Splitting on both '.' and '_' makes "1.2_3" and "1_2.3" compare alike.
            string[] ecuVersion = EcuVersion.Split(new char[] { '.', '_' });

            foreach (Range range in Properties.EcuRange)
            {
                // Compare the range with the EcuVersion to see if ecuVersion is withing the range
                if (range.Low == null)
                {
                    // A missing Low leaves the range open below and a missing High leaves it open
                    // above. A match needs Low <= version <= High.
                    lowCompare = 1;
                }
                else
                {
                    string[] stringToCompare = range.Low.Split(new char[] { '.', '_' });
                    lowCompare = Compare(stringToCompare, ecuVersion);
                }

                if (range.High == null)
                {
                    highCompare = -1;
                }
                else
                {
                    string[] stringToCompare = range.High.Split(new char[] { '.', '_' });
                    highCompare = Compare(stringToCompare, ecuVersion);
                }

                // The first matching range wins; an empty EcuRange gives false.
                if (lowCompare >= 0 && highCompare <= 0)
                {
                    // We have found the range
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// This function compares two string representation version numbers
        /// </summary>
        /// <param name="stringToCompare">The string representing the version</param>
        /// <param name="ecuVersion">The version to compare to</param>
        /// <returns>Return 0 if they match, a positive value if the ecu version is greater, else a negative value.</returns>
        private static int Compare(string[] stringToCompare, string[] ecuVersion)
        {
            int compare = 0;
            // Only the parts both versions have are compared, so "1.2" counts as equal to "1.2.5".
            int commonLength = stringToCompare.Length > ecuVersion.Length ? ecuVersion.Length : stringToCompare.Length;

            for (int i = 0; i < commonLength; i++)
            {
                // Parts compare as ordinal strings, not numbers, so "10" sorts before "9". Range
                // parts need the same width as the ECU's to order correctly.
                compare = string.Compare(ecuVersion[i], stringToCompare[i], StringComparison.Ordinal);
                if (compare != 0)
                {
                    break;
                }
            }
            return compare;
        }
    }
}
