/*
 * Overlay states run from NONE at 0 through STATS at 9, with no count member.
 */
namespace WelmeZa.GameCore
{
	public enum TabOverlayState
	{
		NONE,

		MAP,
		CITIES,
		LAWS,
		INHERITANCE,
		TECHS,
		TECHS_FULL,
		VICTORY,
		HISTORY,
		STATS
	};
}
