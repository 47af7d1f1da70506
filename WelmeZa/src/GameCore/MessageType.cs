namespace WelmeZa.GameCore
{
    /// <summary>
    /// The kind of each message in a game update stream, written as an int before the message
    /// body. END closes the stream.
    /// </summary>
    public enum MessageType
    {
        END,
        FORCE_DIRTY_ALL,
        SHOW_GAME,
        INIT_CLIENT,
        GAME_DIRTY,
        PLAYER_DIRTY,
        TRIBE_DIRTY,
        TILE_DIRTY,
        UNIT_DIRTY,
        CHARACTER_DIRTY,
        CITY_DIRTY,
        UPDATE,
        PLAYER_CONNECTION,
        COMPLETE_SCENARIO,
        UNLOCK_ACHIEVEMENT,
        MOVE_UNDO,

        NUM_TYPES
    }
}
