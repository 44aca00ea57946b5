/*
 * Spanish two-letter weekday codes with the same 0 to 6 numbering from Sunday.
 */
namespace zenvevan.Models
{
    public enum PeriodicityDayEs
    {
        Do = 0,
        Lu = 1,
        Ma = 2,
        Mi = 3,
        Ju = 4,
        Vi = 5,
        Sá = 6
    }
}
