/*
 * NONE is -1, so SELECT_CITY is 0 and EXIT is 14; inserting a member renumbers later ones.
 */
namespace WelmeZa.GameCore
{
	public enum UpdateType
	{
		NONE = -1,

		SELECT_CITY,
		SELECT_UNIT,
		TILE_TEXT,
		DO_AUDIO,
		LOOK_AT_SOUND,
		UNIT_MOVE,
		UNIT_BATTLE_ACTION,
		UNIT_ACTION,
		IMPROVEMENT_ACTION,
		INIT_CYCLE,
		ACTIVE_PLAYER,
		PLAYER_ORDERS_LEFT,
		CIQ_EVENT,
		CHECK_COMPLETED_GAME,
		EXIT,
	}
}
