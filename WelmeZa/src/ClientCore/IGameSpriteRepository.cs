/*
 * Declares lookups that map game keys, unit, portrait, nation and tribe values to sprite names,
 * sprite paths, inline icon text or TextVariable objects, and a pass over XML sprite tags in a
 * string. Icon methods come in three forms: a string result, a form that takes and returns a
 * StringBuilder so calls can chain, and a TextVariable result. The three colored forms share one
 * default color string.
 */
using Ixretec.SystemCore;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
    public interface IGameSpriteRepository
    {
        bool IsNullSprite(string spriteName);
        string GetSpriteName<T>(T key);
        string GetSpritePath<T>(T key);
        string GetInlineIcon<T>(T key);
        string GetColoredInlineIcon(string spriteName, string colorHex = "#ffffffff");
        StringBuilder GetInlineIcon<T>(StringBuilder output, T key);
        StringBuilder GetColoredInlineIcon<T>(StringBuilder output, T key, string colorHex = "#ffffffff");
        TextVariable GetInlineIconVariable<T>(T key);
        TextVariable GetInlineIconVariable(string spriteName);
        TextVariable GetColoredInlineIconVariable<T>(T key, string colorHex = "#ffffffff");

        string GetPortraitSpritePath(UnitType eUnit);
        string GetBackgroundPath(UnitType eUnit);
        string GetPortraitSpritePath(UnitType eUnit, GenderType eGender);
        /// <summary>
        /// Only the tribe portrait lookup has a fallback flag, and it is on unless the caller
        /// passes false.
        /// </summary>
        string GetPortraitSpritePath(UnitType eUnit, TribeType eTribe, bool bDefaultIfNotFound = true);

        string GetSpritePath(CharacterPortraitType ePortrait);
        string GetSpritePath(CharacterPortraitType ePortrait, CharacterAgeGroupType eAgeGroup);

        string GetPortraitBackgroundPath(NationType eNation);
        string GetPortraitBackgroundPath(TribeType eTribe);

        string GetSpriteNameByName(string spriteName);

        string ParseXmlSpriteTags(string zText);

    }
}
