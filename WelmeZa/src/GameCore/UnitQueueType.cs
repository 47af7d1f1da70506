/*
 * NONE is -1, then MOVETO is 0 through BUILD_IMPROVEMENT at 3.
 */
namespace WelmeZa.GameCore
{
	public enum UnitQueueType
	{
		NONE = -1,

		MOVETO,
		ADD_ROAD,
		REPAIR_IMPROVEMENT,
		BUILD_IMPROVEMENT,
	}
}
