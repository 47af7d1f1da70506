/*
 * NONE is -1, then IMPROVE is 0, CHOP 1, ROAD 2 and URBAN 3.
 */
namespace WelmeZa.GameCore
{
	public enum WorkerActionType
	{
		NONE = -1,

		IMPROVE,
		CHOP,
		ROAD,
		URBAN,
	}
}
