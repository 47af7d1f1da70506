/*
 * Five game modes, SINGLE_PLAYER = 0 through SERVER = 4; NONE is -1.
 */
namespace WelmeZa.GameCore
{
    public enum GameModeType
    {
        NONE = -1,

        SINGLE_PLAYER = 0,
        NETWORK,
        PLAY_BY_CLOUD,
        HOTSEAT,
        SERVER
    }
}
