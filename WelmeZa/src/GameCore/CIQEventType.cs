/*
 * Six event kinds, numbered WAR = 0 to UNCOVERRUIN = 5; NONE is -1.
 */
namespace WelmeZa.GameCore
{
    public enum CIQEventType
    {
        NONE = -1,

        WAR = 0,
        NATIONELIMINATED,
        PEACE,
        CRITICAL,
        KILL,
        UNCOVERRUIN
    }
}
