/*
 * Defines named categories with fixed integer values: NONE as -1, the rest numbered 0 through 10.
 */
namespace WelmeZa.GameCore
{
	public enum CycleType
	{
		/// <summary>
		/// -1 keeps "no category" outside the contiguous 0–10 range.
		/// </summary>
		NONE = -1,
		FOUND = 0,
		GREAT_PERSON = 1,
		WORKER = 2,
		DISCIPLE = 3,
		SCOUT = 4,
		CARAVAN = 5,
		MILITARY_WATER = 6,
		MILITARY_SIEGE = 7,
		MILITARY_RANGED = 8,
		MILITARY_MOUNTED = 9,
		MILITARY_INFANTRY = 10
	}
}
