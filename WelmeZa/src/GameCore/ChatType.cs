/*
 * Chat targets CLEAR = 0 through ALL = 3, with NONE = -1.
 */
namespace WelmeZa.GameCore
{
    public enum ChatType
    {
        NONE = -1,

        CLEAR = 0,
        PLAYER,
        TEAM,
        ALL
    }
}
