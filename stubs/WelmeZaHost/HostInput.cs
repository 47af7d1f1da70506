// Stand-in for the game host's input device: the keys and mouse buttons the host presses, handed to the listeners.
using System.Collections.Generic;
using UnityEngine;

namespace WelmeZa.ClientCore
{
	public class HostInput : IInput
	{
		protected HashSet<KeyCode> mseKeysDown = new HashSet<KeyCode>();
		protected HashSet<MouseButton> mseButtonsDown = new HashSet<MouseButton>();
		protected List<IInputListener> maListeners = new List<IInputListener>();
		protected Vector2 mvMousePosition;
		protected bool mbConsumed;
		public bool mbShiftDown;
		public bool mbAltDown;
		public bool mbControlDown;

		public virtual bool isKeyDown(KeyCode eKey) { return mseKeysDown.Contains(eKey); }
		public virtual bool isShiftDown() { return mbShiftDown; }
		public virtual bool isAltDown() { return mbAltDown; }
		public virtual bool isControlDown() { return mbControlDown; }
		public virtual bool isMouseButtonDown(MouseButton eButton) { return mseButtonsDown.Contains(eButton); }
		public virtual bool isMouseOnScreen() { return true; }
		public virtual Vector2 getMousePosition() { return mvMousePosition; }
		public virtual void addListener(IInputListener pListener) { maListeners.Add(pListener); }
		public virtual void removeListener(IInputListener pListener) { maListeners.Remove(pListener); }

		/// <summary>
		/// A new frame: nothing has consumed the input yet.
		/// </summary>
		public virtual void update() { mbConsumed = false; }
		public virtual bool isConsumed() { return mbConsumed; }
		public virtual void markConsumed() { mbConsumed = true; }
		public virtual HashSet<KeyCode> getCurrentKeyInputs() { return new HashSet<KeyCode>(mseKeysDown); }
	}
}
