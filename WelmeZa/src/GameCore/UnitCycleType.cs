/*
 * NONE is -1, then FOUND is 0 through MILITARY_INFANTRY at 9.
 */
namespace WelmeZa.GameCore
{
	public enum UnitCycleType
	{
		NONE = -1,

		FOUND,
		WORKER,
		DISCIPLE,
		SCOUT,
		CARAVAN,
		MILITARY_WATER,
		MILITARY_SIEGE,
		MILITARY_RANGED,
		MILITARY_MOUNTED,
		MILITARY_INFANTRY,
	};
}
