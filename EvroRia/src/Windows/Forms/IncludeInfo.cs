/*
 * Four choices: none, Esn, Vin, or both; None is 0.
 */
namespace EvroRia.Windows.Forms
{
    public enum IncludeInfo
    {
        None,
        IncludeEsn,
        IncludeVin,
        IncludeEsnAndVin
    }
}
