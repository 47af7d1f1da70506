/*
 * Declares hotkey queries: whether a HotkeyType is pressed, and its key text as a TextVariable or
 * through a StringBuilder, with a binding index and a condensed option.
 */
using WelmeZa.GameCore;
using WelmeZa.GameCore.Text;
using Ixretec.SystemCore;

namespace WelmeZa.ClientCore
{
	public interface IHotkeys
	{
		bool IsHotkeyPressed(HotkeyType eHotkey, bool bAllowMultikeys = false, bool bCheckIgnores = true);
        TextVariable GetHotkeyStringVariable(TextManager textManager, HotkeyType eHotkey, int index = 0, bool bUseCondensed = false);
        TextVariable GetSimpleHotkeyStringVariable(TextManager textManager, HotkeyType eHotkey);
        StringBuilder GetHotkeyString(StringBuilder output, HotkeyType eHotkey, int index = 0, bool bUseCondensed = false);
    }
}
