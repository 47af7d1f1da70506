/*
 * Three case styles numbered 0 to 2: upper, lower and sentence case.
 */
using Ixretec.SystemCore;

namespace WelmeZa.GameCore.Text
{
	public enum CapitalizationType
	{
		UPPERCASE,
		LOWERCASE,
		SENTENCECASE
	}
}
