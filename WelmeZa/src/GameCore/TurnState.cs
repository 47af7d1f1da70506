/*
 * Three turn states numbered 0 to 2, and NUM_TYPES equals 3, their count.
 */
namespace WelmeZa.GameCore
{
	public enum TurnState
	{
		WAITING,
		IDLE,
		END_TURN,

		NUM_TYPES
	};
}
