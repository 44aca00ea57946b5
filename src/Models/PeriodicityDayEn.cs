/*
 * Two-letter weekday codes numbered 0 to 6 from Sunday, matching DayOfWeek numbering.
 */
namespace zenvevan.Models
{
    public enum PeriodicityDayEn
    {
        Su = 0, //Sunday
        Mo = 1,
        Tu = 2,
        We = 3,
        Th = 4,
        Fr = 5,
        Sa = 6
    }
}
