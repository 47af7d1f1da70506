/*
 * Declares MapClassType, an sbyte enum whose only named value, NONE, is -1.
 */
namespace WelmeZa.GameCore
{
	public enum MapClassType : sbyte
	{
		NONE = -1
	}
}
