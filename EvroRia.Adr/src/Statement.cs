using EvroRia.Windows.Forms.Diagnostics.Panels.Instruments;

namespace EvroRia.Adr
{
    /// <summary>
    /// Phase of a diagnosis run, from Ready through running, verifying, finishing, cancelling and
    /// reviewing.
    /// </summary>
    public enum DiagnosisState
    {
        Ready,
        Running,
        Verifying,
        Finishing,
        FinishingRunning,
        CancelingVerify,
        CancelingRunning,
        ReviewingRunning,
        ReviewingVerify
    }

    /// <summary>
    /// How long a statement needs the connection. No means it does not need one.
    /// </summary>
    public enum NeedConnection
    {
        No,
        EnableNext,
        StatementComplete,
        SnapshotEnd
    }

    //! Stage and Statement results
    /*!
    *    Different options for the result of a stage or statement
    */
    public enum StageResult
    {
        InProgress,         //!< Stage hasn't finished. Continue with it.
        JumpToNext,         //!< Stage popped correct choice. Jump to next stage.
        FixCode,            //!< Stage popped Fix Code. Insert Fix Code Stage (D2b only).
        Feedback,           //!< Stage popped Feedback. Popup.
        Finished            //!< Stage finished. Try to go to next.
    }

    /// <summary>
    /// Outcome of a single statement. Tolerance.CheckWithinTolerance only ever returns Yes or No.
    /// </summary>
    public enum StatementResult
    {
        None,
        InProgress,
        Next,
        Option,
        Yes,
        No,
        Finish,
        Goto,
        GotoVerify,
        Retry,
        FixCode,
        Feedback,
        Cancel
    }

    public enum DisplayResult
    {
        Wait,
        Immediate
    }

    /// <summary>
    /// How several conditions combine: And needs all of them, Or needs at least one.
    /// </summary>
    public enum OperationType
    {
        And,
        Or
    }

    enum ExpressionType
    {
        Instrument,
        Constant,
        Sum,
        Difference
    }
}
