// Stand-in for the game host's sprite repository: names each sprite after its key, loads no images.
using Ixretec.SystemCore;
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;

namespace WelmeZa.ClientCore
{
	public class HostSpriteRepository : IGameSpriteRepository
	{
		public virtual bool IsNullSprite(string spriteName) { return string.IsNullOrEmpty(spriteName); }
		public virtual string GetSpriteName<T>(T key) { return key?.ToString() ?? ""; }
		public virtual string GetSpritePath<T>(T key) { return "Sprites/" + GetSpriteName(key); }
		public virtual string GetInlineIcon<T>(T key) { return "<sprite=\"" + GetSpriteName(key) + "\">"; }
		public virtual string GetColoredInlineIcon(string spriteName, string colorHex = "#ffffffff") { return "<sprite=\"" + spriteName + "\" color=" + colorHex + ">"; }
		public virtual StringBuilder GetInlineIcon<T>(StringBuilder output, T key) { return output.Append(GetInlineIcon(key)); }
		public virtual StringBuilder GetColoredInlineIcon<T>(StringBuilder output, T key, string colorHex = "#ffffffff") { return output.Append(GetColoredInlineIcon(GetSpriteName(key), colorHex)); }
		public virtual TextVariable GetInlineIconVariable<T>(T key) { return TextExtensions.TEXTVAR(GetInlineIcon(key)); }
		public virtual TextVariable GetInlineIconVariable(string spriteName) { return TextExtensions.TEXTVAR(GetInlineIcon(spriteName)); }
		public virtual TextVariable GetColoredInlineIconVariable<T>(T key, string colorHex = "#ffffffff") { return TextExtensions.TEXTVAR(GetColoredInlineIcon(GetSpriteName(key), colorHex)); }
		public virtual string GetPortraitSpritePath(UnitType eUnit) { return GetSpritePath(eUnit); }
		public virtual string GetBackgroundPath(UnitType eUnit) { return GetSpritePath(eUnit) + "_BACKGROUND"; }
		public virtual string GetPortraitSpritePath(UnitType eUnit, GenderType eGender) { return GetSpritePath(eUnit) + "_" + eGender; }
		/// <summary>
		/// bDefaultIfNotFound is ignored in this stub; the tribe name is always appended.
		/// </summary>
		public virtual string GetPortraitSpritePath(UnitType eUnit, TribeType eTribe, bool bDefaultIfNotFound = true) { return GetSpritePath(eUnit) + "_" + eTribe; }
		public virtual string GetSpritePath(CharacterPortraitType ePortrait) { return GetSpritePath<CharacterPortraitType>(ePortrait); }
		public virtual string GetSpritePath(CharacterPortraitType ePortrait, CharacterAgeGroupType eAgeGroup) { return GetSpritePath(ePortrait) + "_" + eAgeGroup; }
		public virtual string GetPortraitBackgroundPath(NationType eNation) { return GetSpritePath(eNation) + "_BACKGROUND"; }
		public virtual string GetPortraitBackgroundPath(TribeType eTribe) { return GetSpritePath(eTribe) + "_BACKGROUND"; }
		public virtual string GetSpriteNameByName(string spriteName) { return spriteName; }
		/// <summary>
		/// This stub returns the text unchanged, with no sprite tags parsed.
		/// </summary>
		public virtual string ParseXmlSpriteTags(string zText) { return zText; }
	}
}
