/*
 * Six log categories, SUMMARY = 0 to RELIGION = 5; NUM_TYPES equals 6.
 */
namespace WelmeZa.GameCore
{
    public enum GameLogCategoryType
    {
        NONE = -1,

        SUMMARY = 0,
        COMBAT,
        ECONOMY,
        SCIENCE,
        GOAL,
        RELIGION,

        NUM_TYPES
    }
}
