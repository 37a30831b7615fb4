/*
 * Named expiration periods; Immediate comes last, after OneYear, with value 7.
 */
namespace EvroRia.Common
{
    public enum ExpirationAge
    {
        Never,
        OneDay,
        OneWeek,
        OneMonth,
        ThreeMonths,
        SixMonths,
        OneYear,
        Immediate,
    }
}
