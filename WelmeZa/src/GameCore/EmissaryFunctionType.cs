/*
 * Two emissary functions, PEACE = 0 and TRUCE = 1; NONE is -1.
 */
namespace WelmeZa.GameCore
{
    public enum EmissaryFunctionType
    {
        NONE = -1,

        PEACE = 0,
        TRUCE,
    }
}
