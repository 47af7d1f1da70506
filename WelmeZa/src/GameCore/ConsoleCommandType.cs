/*
 * Besides NONE = -1, names one command, EVENT_STORY, whose value is 0.
 */
namespace WelmeZa.GameCore
{
    public enum ConsoleCommandType
    {
        NONE = -1,
        EVENT_STORY,
    }
}
