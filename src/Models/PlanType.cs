/*
 * Plan categories with explicit values 1 to 29 and no gaps, so reordering members keeps each
 * number and default value 0 names none.
 */
namespace zenvevan.Models
{
    public enum PlanType
    {
        Hurricane = 1,
        Flood = 2,
        Fire = 3,
        Evacuation = 4,
        Earthquake = 5,
        Shooter = 6,
        Aircrash = 7,
        Attack = 8,
        Forestfire = 9,
        Trade = 10,
        Strike = 11,
        Collapse = 12,
        Prisioner = 13,
        Poison = 14,
        Reservoir = 15,
        NuclearExplosion = 16,
        Radiactive = 17,
        Robbery = 18,
        StrikeII = 19,
        StoneFall = 20,
        BiologicRisk = 21,
        Bomb = 22,
        Terrorism = 23,
        Tsunami = 24,
        Twister = 25,
        Surge = 26,
        CarCrash = 27,
        Eruption = 28,
        /// <summary>
        /// OtherPlan holds the highest value, 29; a member added after it would take 30.
        /// </summary>
        OtherPlan = 29
    }
}
