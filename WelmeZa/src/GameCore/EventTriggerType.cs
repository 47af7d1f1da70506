/*
 * Event trigger enum with only NONE = -1; other values are casts.
 */
namespace WelmeZa.GameCore
{
    public enum EventTriggerType
    {
        NONE = -1,
    }
}
