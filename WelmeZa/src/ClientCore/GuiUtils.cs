/*
 * Computes a point inside a rect from its size, anchored position and one of nine alignments.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelmeZa.ClientCore
{
    public class GuiUtils
    {
        public static Vector2[] offsetVectors = 
        {
            new Vector2(-1f, -1f),
            new Vector2(0f, -1f),
            new Vector2(1f, -1f),
            new Vector2(-1f, 0f),
            new Vector2(0f, 0f),
            new Vector2(1f, 0f),
            new Vector2(-1f, 1f),
            new Vector2(0f, 1f),
            new Vector2(1f, 1f)
        };

        public static Vector2 GetOffsetPosition(Vector2 sizeDelta, Vector2 anchoredPosition, RectTransformOffset alignment = RectTransformOffset.MIDDLE_CENTER)
        {
            float halfX = sizeDelta.x * 0.5f;
            float halfY = sizeDelta.y * 0.5f;
            // Size (100,50) at (0,0) gives halves 50 and 25 and center (50,-25). offsetVectors[4]
            // is (0,0) and keeps that point; offsetVectors[0] is (-1,-1) and moves it by (-50,-25)
            // to (0,-50).
            Vector2 localPosition = anchoredPosition + new Vector2(halfX, -halfY);
            float offsetX = offsetVectors[(int)alignment].x * halfX;
            float offsetY = offsetVectors[(int)alignment].y * halfY;

            return localPosition + new Vector2(offsetX, offsetY);
        }
    }
}
