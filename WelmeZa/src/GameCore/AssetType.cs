/*
 * Names only two negative values, DEFAULT = -2 and NONE = -1; any other asset must be an integer
 * cast.
 */
namespace WelmeZa.GameCore
{
    public enum AssetType
    {
        DEFAULT = -2,
        NONE = -1,
    }
}
