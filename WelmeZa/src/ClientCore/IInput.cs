/*
 * Declares polled keyboard and mouse state, a listener list for key and mouse events, a per-frame
 * update call and a consumed flag that callers can set and test.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelmeZa.ClientCore
{
    public enum MouseButton
    {
        /// <summary>
        /// Numbered 0, 1 and 2 as in Unity's own mouse button indices, so an int cast gives that
        /// index.
        /// </summary>
        Left = 0,
        Right = 1,
        Middle = 2,
    }
    public interface IInput
    {
        bool isKeyDown(KeyCode eKey);
        bool isShiftDown();
        bool isAltDown();
        bool isControlDown();
        bool isMouseButtonDown(MouseButton eButton);
        bool isMouseOnScreen();
        Vector2 getMousePosition();

        void addListener(IInputListener pListener);
        void removeListener(IInputListener pListener);
        void update();

        bool isConsumed();
        void markConsumed();

        HashSet<KeyCode> getCurrentKeyInputs();
    }
}
