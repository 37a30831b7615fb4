using System.Collections.Generic;
using SapiLayer1;
using EvroRia.Common;
using System;

namespace EvroRia.Adr.RecordParametersStep
{
    /// <summary>
    /// Contains the logic for the RecordParameterStep statement.
    /// </summary>
    sealed class LogicClass : StatementLogic<PropertiesClass>
    {
        // ReadParameters object used to read the parameters in the ReadParameters class
        ReadParameters readParameters;

        /// <summary>
        /// Initializes the data collected from all the parameters.
        /// </summary>
        /// <param name="properties">properties class having all the attributes initialized</param>
        /// <param name="container">generic program for containing the content of StatementLogic class</param>
        public override void Initialize(PropertiesClass properties, StatementContainer container)
        {
            base.Initialize(properties, container);
            Executive.RequireConnection(NeedConnection.EnableNext);
        }
        
        /// <summary>
        /// Starts reading the parameters
        /// </summary>
        public void StartReading()
        {
            // Nothing is read until StartReading is called. The handler must be attached before
            // Initialize, because an empty list raises ReadComplete synchronously inside it.
            readParameters = new ReadParameters(GetParameterList());
            readParameters.ReadComplete += new EventHandler(readParameters_ReadComplete);
            readParameters.Initialize();
        }

        /// <summary>
        /// This function is used to get the list of parameter used
        /// </summary>
        /// <returns>List containing the list of parameter used</returns>
        IList<SapiLayer1.Parameter> GetParameterList()
        {
            // Each instrument entry gives one parameter, in key order. Two entries from the same
            // group therefore cause that group to be read twice.
            IList<SapiLayer1.Parameter> paraList = new List<SapiLayer1.Parameter>();
            SapiLayer1.Parameter parameter;

            foreach (string uniqueKey in Properties.ParameterData.Instruments.Keys)
            {
                parameter = DataProvider.GetParameter(Properties.ParameterData.Instruments[uniqueKey].Instrument);
                paraList.Add(parameter);
            }
            return paraList;
        }

        /// <summary>
        /// Event Member called from the SAPI thread when all the parameter readings are complete.
        /// </summary>
        /// <param name="sender">object of the class that called theis function</param>
        /// <param name="e">event data for the current event</param>
        void readParameters_ReadComplete(object sender, EventArgs e)
        {
            ReadParameters();
        }

        /// <summary>
        /// This function is used to read the parameter's values one after other
        /// </summary>
        private void ReadParameters()
        {
            DataItem item;
            // Once all groups are read, each entry takes its value from the data provider.
            // SetParameterInfo throws on a value that is still null, and that happens before
            // completion is signalled.
            foreach (string uniqueKey in Properties.ParameterData.Instruments.Keys)
            {
                item = DataProvider.GetData(Properties.ParameterData.Instruments[uniqueKey].Instrument);
                Properties.ParameterData.Instruments[uniqueKey].SetParameterInfo(item);
            }

            OnDataUpdated(this, null);

            OnEnableNext(StatementResult.Next);
        }

        /// <summary>
        /// Unsubscribes the objects
        /// </summary>
        public override void Unsubscribe()
        {
            if (readParameters != null)
                readParameters.ReadComplete -= new EventHandler(readParameters_ReadComplete);
            base.Unsubscribe();
        }
    }
}
