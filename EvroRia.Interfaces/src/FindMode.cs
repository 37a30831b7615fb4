namespace EvroRia.Interfaces
{
    /// <summary>
    /// Next is 0, so it is the default search direction.
    /// </summary>
    public enum FindMode
    {
        Next,       // The text descent order of the source supporting the find.
        Previous    // The reverse text descent order of the source supporting the find.
    }
}
