/*
 * Lists command kinds for settings, saves, the map, economy, diplomacy, units, characters,
 * scenario editing, testing and chat as one enum, grouped under comment headings. NONE is -1, and
 * the rest count up from PLAYER_NAME = 0 in declaration order, so LOAD is 8. Inserting a member in
 * the middle of the list renumbers every member after it.
 */
namespace WelmeZa.GameCore
{
    public enum ActionType
    {
        NONE = -1,

        //settings
        PLAYER_NAME = 0,
        CUSTOM_PLAYER_NAME,
        TURN_STYLE,
        TURN_TIMER,
        PAUSE,
        TURN_LOCK,
        PLAYER_OPTION,

        //save and load
        SAVE,
        LOAD,
        CLOUD_LOAD,
        CLOUD_CONTINUE,
        UNLOAD,
        SAVE_SCENARIO,

        //tools
        REMOVE_POPUP,

        //map
        REMOVE_LANDMARK_RENAME,
        /// <summary>
        /// A separate member from REMOVE_LANDMARK_RENAME just above it.
        /// </summary>
        RENAME_LANDMARK,
        CLEAR_COMPLETED_BUILD_LIST,
        TURN_REPLAY,
        UNDO,
        REDO,

        //diplomacy
        PLAYER_EMAIL,

        //research
        TARGET_TECH,

        //chat
        PING,
        CHAT,

        //Turn End
        KICK,
        END_TURN,

        //Timer
        EXTEND_TIME,

        //Economy
        GIFT_YIELD,
        BUY_YIELD,
        SELL_YIELD,
        CONVERT_ORDERS,
        CONVERT_LEGITIMACY,

        //Research
        RESEARCH_TECH,
        REDRAW_TECH,

        //Strategy
        SELECT_LAW,

        //Trade
        TRADE_CITY_LUXURY,
        TRADE_FAMILY_LUXURY,
        TRADE_TRIBE_LUXURY,
        TRADE_PLAYER_LUXURY,

        //Gift
        GIFT_CITY,

        //City
        RENAME_CITY,

        //Diplomacy
        ALLY_TRIBE,
        ALLY_TEAM,
        DIPLOMACY_PEACE,
        DIPLOMACY_PEACE_TRIBE,
        DIPLOMACY_TRUCE,
        DIPLOMACY_TRUCE_TRIBE,
        DIPLOMACY_HOSTILE_TRIBE,
        DIPLOMACY_HOSTILE,

        //Victory
        VICTORY_TEAM,

        //Build
        BUILD_PROJECT,
        BUILD_SPECIALIST,
        BUILD_UNIT,
        BUILD_QUEUE,

        //City Hurry
        HURRY_CIVICS,
        HURRY_TRAINING,
        HURRY_MONEY,
        /// <summary>
        /// Hurry actions run CIVICS, TRAINING, MONEY, POPULATION, ORDERS, but CityBuildHurryType
        /// puts ORDERS before POPULATION. Matching the two therefore needs an explicit mapping
        /// rather than a fixed offset.
        /// </summary>
        HURRY_POPULATION,
        HURRY_ORDERS,

        //Person
        MAKE_GENERAL,
        RELEASE_GENERAL,
        MAKE_GOVERNOR,
        RELEASE_GOVERNOR,
        MAKE_AGENT,
        RELEASE_AGENT,
        START_MISSION,
        ABANDON_AMBITION,

        //Decision
        MAKE_DECISION,
        REMOVE_DECISION,
        MODAL_DECISION,

        //Unit
        SELECT_UNIT,
        MOVE_UNIT,
        SWAP,
        ATTACK,
        HEAL,
        FORTIFY,
        TESTUDO,
        MARCH,
        UNLIMBER,
        ANCHOR,

        PILLAGE,

        BURN,

        WAKE,
        PASS,
        SLEEP,
        SENTRY,
        LOCK,

        REPAIR,

        FOUND_CITY,
        JOIN_CITY,

        ADD_ROAD,
        ROAD_TO,

        ADD_URBAN,

        UPGRADE_IMPROVEMENT,
        BUILD_IMPROVEMENT,
        CANCEL_IMPROVEMENT,
        CANCEL_UNIT_QUEUE,

        REMOVE_VEGETATION,

        HARVEST_RESOURCE,

        UNIT_AUTOMATE,
        BUY_TILE,

        CREATE_AGENT_NETWORK,

        CARAVAN_MISSION_START,
        CARAVAN_MISSION_CANCEL,

        PROMOTE,
        UPGRADE,

        RECRUIT_MERCENARY,
        HIRE_MERCENARY,
        GIFT_UNIT,
        LAUNCH_OFFENSIVE,

        ESTABLISH_THEOLOGY,

        SPREAD_RELIGION,
        PURGE_RELIGION,
        SPREAD_RELIGION_TRIBE,

        DISBAND,

        UNIT_NAME,

        //Character
        SAW_TECH_DISCOVERED,
        CHARACTER_NAME,
        CHARACTER_CREATE,
        CHARACTER_TRAIT,
        CHARACTER_RATING,
        CHARACTER_XP,
        CHARACTER_COGNOMEN,
        CHARACTER_NATION,
        CHARACTER_FAMILY,
        CHARACTER_KILL,

        CUSTOM_NAME,
        MAKE_NATION,
        CITY_OWNER,
        DO_AI_TURN,

        CHEAT,

        //Scenario Make Mode
        SET_SPECIALIST,
        CHANGE_CITIZENS,
        CHANGE_PROJECT,
        CHANGE_RELIGION,
        SET_CITY_FAMILY,
        SET_CITY_FAMILY_SEAT,
        CHANGE_CITY_DAMAGE,
        GROW_CULTURE,
        CHANGE_CITY_BUILD_TURNS,
        CHANGE_CITY_DISCONTENT_LEVEL,

        CREATE_CITY,
        REMOVE_CITY,
        MOVE_CITY,

        CREATE_UNIT,
        /// <summary>
        /// An editor move, kept separate from the MOVE_UNIT play action.
        /// </summary>
        MOVE_UNIT_EDITOR,

        INCREMENT_LEVEL,
        SET_IMPROVEMENT,
        SET_CITY_SITE,
        IMPROVEMENT_TRIBE,
        IMPROVEMENT_BUILD_TURNS,
        SET_VEGETATION,

        CHANGE_UNIT_COOLDOWN,
        CHANGE_UNIT_DAMAGE,
        SET_UNIT_FAMILY,
        CHANGE_UNIT_OWNER,

        /// <summary>
        /// These tile and map setters still belong to the Scenario Make Mode group that begins at
        /// SET_SPECIALIST.
        /// </summary>
        PILLAGED,
        ROAD,
        RESOURCE,
        TERRAIN,
        TERRAIN_HEIGHT,
        TERRAIN_STAMP,
        TILE_OWNER,
        TILE_REVEAL,
        TILE_BOUNDARY,
        RIVER,

        MAP_REVEAL,
        MAP_UNREVEAL,
        ADD_TECH,
        ADD_YIELD,
        ADD_MONEY,

        /// <summary>
        /// The same name appears in other enums with their own values:
        /// ConsoleCommandType.EVENT_STORY and DecisionType.EVENT_STORY are 0, and
        /// GameLogType.EVENT_STORY is 42.
        /// </summary>
        EVENT_STORY,
        EVENT_STORY_MAX_PRIORITY,
        EVENT_TRIGGER_UNIT,

        ADD_PLAYER_GOAL,
        REMOVE_PLAYER_GOAL,
        FINISH_PLAYER_GOAL,
        ADD_PLAYER_RELATIONSHIP,
        REMOVE_PLAYER_RELATIONSHIP,

        //Testing
        TEST_EVENTS,

        //Chat
        CLEAR_CHAT,
        /// <summary>
        /// This is a second Chat heading, apart from the earlier one that holds CHAT;
        /// ChatType.CLEAR is a different enum.
        /// </summary>
        CLEAR_LOG_TYPE,

        CHARACTER_IGNORE_REMINDER,
        CITY_IGNORE_REMINDER,
        COUNCIL_IGNORE_REMINDER,

        CUSTOM_ACTION,
        SET_PLAYER_ACHIEVEMENT,

        PLAYER_LOG,
        SET_LEADER,
        SET_TRIBE_LEADER,

        CHARACTER_COURTIER,

        ADD_CHARACTERMEMORY,
        ADD_FAMILYMEMORY,
        ADD_PLAYERMEMORY,
        ADD_TEAMMEMORY,
        ADD_TRIBEMEMORY,
        ADD_RELIGIONMEMORY,

        SET_TILE_NAME,

        SET_FAMILYHEAD,
        CHARACTER_RELIGIONHEAD,
        /// <summary>
        /// A new member added after this last one leaves every existing value unchanged.
        /// </summary>
        CHARACTER_RELIGION,
    }
}
