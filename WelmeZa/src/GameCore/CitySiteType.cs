namespace WelmeZa.GameCore
{
    /// <summary>
    /// Stored as sbyte to keep per-tile data small, so values must stay within -128 to 127.
    /// </summary>
    public enum CitySiteType : sbyte
    {
        NONE = -1,
        ACTIVE_START,      // unclaimed starting site
        ACTIVE_RESERVED,   // cultureless, replaced by a city on claiming turn
        ACTIVE,            // site can be founded by Settlers
        USED,              // site contains a city
    }
}
