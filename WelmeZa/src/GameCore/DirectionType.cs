/*
 * Six directions numbered clockwise from NW = 0; the opposite of d is (d + 3) % 6, so NW pairs
 * with SE.
 */
namespace WelmeZa.GameCore
{
    public enum DirectionType
    {
        NONE = -1,
        
        NW = 0,
        NE,
        E,
        SE, 
        SW,
        W,

        NUM_TYPES,
    }
}
