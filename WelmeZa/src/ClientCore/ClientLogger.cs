using System;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	/// <summary>
	/// Implements ILogger by forwarding each call to Unity's Debug console at matching severity.
	/// </summary>
	public class ClientLogger : ILogger
	{
		public void LogError (Exception ex)
		{
			// The exception is logged as an object, so Unity prints its string form.
			Debug.LogError(ex);
		}

		public void LogError (String message)
		{
			Debug.LogError(message);
		}
		
		public void LogWarning (String message)
		{
			Debug.LogWarning(message);
		}
	}
}
