/*
 * Thirteen data kinds, TECH = 0 through MISSION = 12, plus NONE = -1.
 */
namespace WelmeZa.GameCore
{
    public enum EventTriggerDataAllowed
    {
        NONE = -1,
        TECH,
        RELIGION,
        THEOLOGY,
        IMPROVEMENT,
        PROJECT,
        SPECIALIST,
        UNIT,
        GOAL,
        COGNOMEN,
        VICTORY,
        CULTURE,
        PROMOTION,
        MISSION,
    }
}
