/*
 * Four attack patterns, PIERCE = 0 through SPLASH = 3, plus NONE = -1.
 */
namespace WelmeZa.GameCore
{
    public enum AttackPatternType
    {
        NONE = -1,

        PIERCE = 0,
        CLEAVE,
        CIRCLE,
        SPLASH,
    }
}
