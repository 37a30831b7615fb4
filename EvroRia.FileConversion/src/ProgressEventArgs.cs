namespace EvroRia.FileConversion
{
    using System;
    
    /// <summary>
    /// Holds information about the progress of a conversion.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        #region Custom Constructors
        
        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="percentComplete">Percentage of the work that is complete.</param>
        public ProgressEventArgs(int percentComplete)
        {
            // Stored as given with no range check, so values outside 0–100 pass through unchanged.
            this.percentComplete = percentComplete;
        }
        #endregion
        
        #region Properties
        
        private int percentComplete;
        
        /// <summary>
        /// Gets the percentage of the work that is complete.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                return this.percentComplete;
            }
        }
        
        #endregion
        
    }
}
