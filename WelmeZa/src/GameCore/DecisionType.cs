/*
 * Eight decision kinds, EVENT_STORY = 0 through CHOOSE_ARCHETYPE = 7; NONE is -1.
 */
namespace WelmeZa.GameCore
{
    public enum DecisionType
    {
        NONE = -1,

        EVENT_STORY,
        CHOOSE_RESEARCH,
        CHOOSE_ITEM,
        CHOOSE_AMBITION,
        CITY_FAMILY,
        OFFER_DIPLOMACY,
        UPGRADE_CHARACTER,
        CHOOSE_ARCHETYPE,
    }
}
