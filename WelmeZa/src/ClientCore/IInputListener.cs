/*
 * Callback contract for key and mouse button press and release events, reported by KeyCode or
 * MouseButton.
 */
using UnityEngine;

namespace WelmeZa.ClientCore
{
    public interface IInputListener
    {
        void onKeyDown(KeyCode eKey);
        void onKeyUp(KeyCode eKey);
        void onMouseDown(MouseButton eButton);
        void onMouseUp(MouseButton eButton);
    }
}
