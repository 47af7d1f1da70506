/*
 * Content sets numbered from BASE_CONTENT = 0 to UNAVAILABLE = 5, which comes after the two event
 * packs.
 */
namespace WelmeZa.GameCore
{
    public enum GameContentType
    {
        NONE = -1,

        BASE_CONTENT = 0,

        NATION_HITTITES,
        CAMPAIGN_GREECE,

        EVENTPACK_RELIGION,
        EVENTPACK_SCANDAL,

        UNAVAILABLE,
    }
}
