/*
 * Five hurry kinds, CIVICS = 0 to POPULATION = 4; NUM_HURRY_TYPES equals 5.
 */
namespace WelmeZa.GameCore
{
    public enum CityBuildHurryType
    {
        NONE = -1,

        CIVICS = 0,
        TRAINING,
        MONEY,
        ORDERS,
        POPULATION,

        NUM_HURRY_TYPES
    }
}
