/*
 * Kinds of game log entry, grouped by blank lines into goal, religion, contact and diplomacy,
 * economy, city, unit, character and chat entries, ending with one debug entry. TURN_SUMMARY is 0
 * and each later name adds one, so EVENT_STORY is 42.
 */
namespace WelmeZa.GameCore
{
    public enum GameLogType
    {
        NONE = -1,

        TURN_SUMMARY = 0,
        POPUP_MESSAGE,
        ACHIEVEMENT,
        DO_BONUS,

        GOAL_STARTED,
        GOAL_FINISHED,
        GOAL_FAILED,

        COURTIER,

        RELIGION_FOUNDED,
        RELIGION_SPREAD,
        THEOLOGY_ESTABLISHED,

        TRIBE_CONTACT,
        TRIBE_DIPLOMACY,
        TEAM_CONTACT,
        TEAM_DIPLOMACY,
        TECH_DISCOVERED,

        RESOURCE_SHORTFALL,
        COVER_DEBT,
        GIFT_ORDERS,
        MAX_ORDERS,
        MAX_CIVICS,
        MAX_TRAINING,
        GENERAL_INJURY,

        CITY_FOUNDED,
        CITY_EVENT,
        CITY_PRODUCTION,
        CITY_CANCELLED,
        CITY_WARNING,

        CAMP_DESTROYED,

        IMPROVEMENT_FINISHED,
        WONDER_ACTIVITY,

        CARAVAN_MISSION,

        OFFENSIVE_LAUNCHED,

        GIFT_GOOD,
        GIFT_PLAYER_CITY,
        GIFT_PLAYER_UNIT,

        MISSION_CANCELLED,

        CHARACTER_ADULT,
        CHARACTER_BIRTH,
        CHARACTER_MARRIAGE,
        CHARACTER_DEATH,
        CHARACTER_SUCCESSION,

        EVENT_STORY,

        UNIT_SEEN,
        UNIT_REBELLED,

        UNIT_ATTACKED,
        UNIT_KILLED,
        UNIT_CAPTURED,
        UNIT_QUEUE_CANCELLED,

        IMPROVEMENT_PILLAGED,

        CITY_ATTACKED,
        CITY_BREACHED,
        CITY_CAPTURED,
        CITY_RAZED,

        PING,
        CHAT,

        //Debug
        AI_DEBUG,

        /// <summary>
        /// Equals 57, the count from TURN_SUMMARY through AI_DEBUG; a type added below this line
        /// would not be counted.
        /// </summary>
        NUM_TYPES
    }
}
