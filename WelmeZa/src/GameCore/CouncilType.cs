namespace WelmeZa.GameCore
{
    /// <summary>
    /// Only NONE is declared. Real values are loaded from game data; NUM_TYPES sizes the client's
    /// fixed council list.
    /// </summary>
    public enum CouncilType
    {
        NONE = -1,

        NUM_TYPES
    }
}
