/*
 * NONE is -1, CIVILIAN through EXPLORATION run 0 to 2, and NUM_TYPES is 3.
 */
namespace WelmeZa.GameCore
{
	public enum UnitCycleGroupType
	{
		NONE = -1,

		CIVILIAN,
		MILITARY,
		EXPLORATION,

		NUM_TYPES
	};
}
