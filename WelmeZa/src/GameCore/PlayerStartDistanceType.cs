/*
 * Three start-distance choices numbered 0 to 2, with no NONE member.
 */
namespace WelmeZa.GameCore
{
	public enum PlayerStartDistanceType
	{
		ADJACENT_TO_HUMAN,
		NORMAL,
		DISTANT_FROM_HUMAN
	}
}
