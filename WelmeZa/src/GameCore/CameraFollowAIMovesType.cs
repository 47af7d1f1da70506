/*
 * Four camera follow levels, SKIP_ALL = 0 to ALL = 3; NUM_TYPES equals 4.
 */
namespace WelmeZa.GameCore
{
    public enum CameraFollowAIMovesType
    {
        NONE = -1,

        SKIP_ALL = 0,
        WAR,
        WAR_OR_TRUCE,
        ALL,

        NUM_TYPES
    }
}
