using System;

namespace WelmeZa.ClientCore
{
	/// <summary>
	/// The logger of NullApplication: with no application around, errors and warnings are dropped.
	/// </summary>
	public class NullLogger : ILogger
	{
		public void LogError(Exception ex) { }
		public void LogError(string message) { }
		public void LogWarning(string message) { }
	}
}
