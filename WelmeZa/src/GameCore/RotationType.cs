/*
 * Backed by sbyte, with NONE at -1, CLOCKWISE at 0 and COUNTER_CLOCKWISE at 1.
 */
namespace WelmeZa.GameCore
{
	public enum RotationType : sbyte
	{
		NONE = -1,
		CLOCKWISE = 0,
		COUNTER_CLOCKWISE,
	};
}
