/*
 * Backed by sbyte, so NONE is -1 and cast values must fit -128 to 127.
 */
namespace WelmeZa.GameCore
{
	public enum TeamType : sbyte
	{
		NONE = -1
	}
}
