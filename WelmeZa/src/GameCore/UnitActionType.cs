/*
 * NONE is -1, so IDLE is 0 and HARVEST is 21; inserting a member renumbers every later one.
 */
namespace WelmeZa.GameCore
{
	public enum UnitActionType
	{
		NONE = -1,

		IDLE,
		MOVE,
		FAST_MOVE,
		MELEE_ATTACK,
		RANGE_ATTACK,
		DEFENSE,
		FORTIFY,
		TESTUDO,
		UNLIMBER,
		TILE_CHANGE,
		ROTATION_CHANGE,
		PROMOTION,
		DESTROY,
		HEAL,
		SPREAD_RELIGION,
		TILE_TEXT,
		IMPROVEMENT,
		VEGETATION,
		BUILD_ROAD,
		REPAIR,
		ADD_URBAN,
		HARVEST,
	}
}
