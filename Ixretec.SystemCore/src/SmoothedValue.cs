using System;
using System.Linq;
using UnityEngine;

namespace Ixretec.SystemCore {
	/// <summary>
	/// Smoothly interpolates between multiple values, averaging out jitter and inconsistancies.
	/// Works kind of like a version of Lerp but for multiple old values and isn't restricted to a 0 to 1 range.
	/// </summary>
	/// <typeparam name="T">The underlying value type</typeparam>
	public class SmoothedValue<T> {
		/// <summary>
		/// The amount of smoothing applied to this value (1 is full smoothing, 0 is none)
		/// </summary>
		public float Smoothness {
			get;
			set;
		} = 0.5f;

		/// <summary>
		/// How much history to keep track of
		/// </summary>
		public int MaxHistory {
			get;
			set;
		} = 10;

		/// <summary>
		/// The last value this object produced before the current one
		/// </summary>
		public T LastSmoothedValue {
			get;
			private set;
		}

		/// <summary>
		/// The value this object is currently producing
		/// </summary>
		public T CurrentSmoothedValue {
			get;
			private set;
		}

		private Func<float, T, T, T> MultiplyAddFunc;
		private ArrayDeque<T> history = new ArrayDeque<T>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SmoothedValue{T}"/> class.
		/// </summary>
		/// <param name="multiplyAddFunc">
		/// A function that takes in three parameters (M, X, B) and produces a value calculated as M * X + B.
		/// M must be a floating point value.
		/// If M is an ordinary value type, consider taking in a wrapper value so you can do Multiply-Add in-place.
		/// </param>
		/// <param name="smoothness">The smoothness value of the value (1 is full smoothness, 0 is none)</param>
		/// <param name="maxHistory">How many other elements to keep track of</param>
		public SmoothedValue(Func<float, T, T, T> multiplyAddFunc, float smoothness = 0.5f, int maxHistory = 10) {
			IxretecAssert.IsNotNull(multiplyAddFunc, "", IxretecAssert.Options.NONE);

			this.MultiplyAddFunc = multiplyAddFunc;

			this.Smoothness = smoothness;
			this.MaxHistory = maxHistory;
		}

		/// <summary>
		/// Reset this SmoothedValue
		/// </summary>
		public void Clear() {
			history.Clear();
			this.LastSmoothedValue = default(T);
			this.CurrentSmoothedValue = default(T);
		}

		/// <summary>
		/// Apply a new value to the stack
		/// </summary>
		/// <param name="value"></param>
		public void Add(T value) {

			// The newest value goes to the front, so it receives the largest weight in
			// CalculateSmoothedValue.
			history.AddFront(value);

			// A loop rather than a single removal, so lowering MaxHistory between calls trims all
			// the excess at once.
			while(history.Count > MaxHistory) {
				history.RemoveBack();
			}

			var currentValue = CalculateSmoothedValue(history, Smoothness, MultiplyAddFunc);

			// On the first sample there is no earlier output, so both values are set to it instead
			// of leaving LastSmoothedValue at default(T).
			if(history.Count <= 1) {
				this.LastSmoothedValue = currentValue;
				this.CurrentSmoothedValue = currentValue;
			} else {
				this.LastSmoothedValue = this.CurrentSmoothedValue;
				this.CurrentSmoothedValue = currentValue;
			}
		}

		/// <summary>
		/// Weights are 1, s, s^2, ... from newest to oldest, normalised to sum to 1. Example: s =
		/// 0.5 with 3 items gives total 1.75, so the weights are about 0.571, 0.286 and 0.143.
		/// </summary>
		private static T CalculateSmoothedValue(ArrayDeque<T> history, float smoothness, Func<float, T, T, T> multiplyAddFunc) {
			float total = 1;
			float m = 1;
			for(int i = 1; i < history.Count; i+=1) {
				m *= smoothness;
				total += m;
			}

			// The sum starts from default(T), so multiplyAddFunc must treat default(T) as a zero
			// for B.
			var currentValue = default(T);

			// With an empty history, total stays 1 and the loop never runs, so the result is
			// default(T).
			m = 1/total;
			foreach(var item in history) {
				currentValue = multiplyAddFunc(m, item, currentValue);
				m *= smoothness;
			}

			return currentValue;
		}
	}
}
