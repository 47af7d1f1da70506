using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// A version of SmoothedValue that specifically tracks Color(32) values
	/// </summary>
	public class SmoothedColor : SmoothedValue<Color> {
		/// <summary>
		/// Initializes a new instance of the <see cref="SmoothedColor"/> class.
		/// </summary>
		/// <param name="smoothness">The smoothness value of the value</param>
		/// <param name="maxHistory">How many other elements to keep track of</param>
		public SmoothedColor(float smoothness = 0.5f, int maxHistory = 10)
		: base((m, x, b) => m * x + b, smoothness, maxHistory) { }
	}
}
