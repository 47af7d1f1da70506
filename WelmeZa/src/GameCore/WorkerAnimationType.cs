/*
 * NONE is -1, then FARM is 0 through BUILD at 4.
 */
namespace WelmeZa.GameCore
{
	public enum WorkerAnimationType
	{
		NONE = -1,

		FARM,
		MINE,
		CUT,
		DIG,
		BUILD,
	}
}
