/*
 * Cooldown type enum naming only NONE = -1; other values are casts.
 */
namespace WelmeZa.GameCore
{
    public enum CooldownType
    {
        NONE = -1,
    }
}
