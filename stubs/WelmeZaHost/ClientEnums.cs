// Stand-in for the game host's client-side type lists (hotkeys, cursors, screen shapes, map views, overlays, networks).
namespace WelmeZa.GameCore
{
	public enum HotkeyType
	{
		NONE = -1,

		CYCLE_IDLE_BUILD,
		CYCLE_IDLE_MILITARY,
		CYCLE_IDLE_EXPLORATION,
		CYCLE_IDLE_CITIES,
		CYCLE_IDLE_DECISIONS,
	}
}

namespace WelmeZa.ClientCore
{
	public enum CursorStateType
	{
		NONE = -1,
	}

	public enum AspectRatioType
	{
		NONE = -1,
	}

	public enum MapType
	{
		NONE = -1,
	}

	public enum MapOverlayType
	{
		NONE = -1,
		NETWORK,
	}

	public enum NetworkType
	{
		NONE = -1,
	}
}
