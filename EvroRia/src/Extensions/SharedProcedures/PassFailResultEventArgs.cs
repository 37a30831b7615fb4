using System;

namespace EvroRia.Extensions.SharedProcedures
{
    /// <summary>
    /// Provides ResultEventArgs with a Pass/Fail Result
    /// </summary>
    public class PassFailResultEventArgs : SapiLayer1.ResultEventArgs
    {
        private Result result;

        /// <summary>
        /// Initializes a new instance of the <see cref="PassFailResultEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public PassFailResultEventArgs(Exception exception)
            : base(exception)
        {
            // Result follows the base class's Succeeded flag for this exception.
            result = Succeeded ? Result.Pass : Result.Fail;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PassFailResultEventArgs"/> class.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="exception">The exception.</param>
        public PassFailResultEventArgs(Result result, Exception exception)
            : base(exception)
        {
            // Result is taken as given and is not checked against the exception, so a Fail may
            // carry no exception and a Pass may carry one.
            this.result = result;
        }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public Result Result
        {
            get { return result; }
            set { result = value; }
        }
    }
}
