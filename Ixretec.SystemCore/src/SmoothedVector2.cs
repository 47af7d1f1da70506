/*
 * Supplies SmoothedValue<Vector2> with m * x + b, a float-scaled vector plus another; defaults
 * 0.5, 10.
 */
using UnityEngine;

namespace Ixretec.SystemCore
{
    public class SmoothedVector2 : SmoothedValue<Vector2>
    {
        public SmoothedVector2(float smoothness = 0.5f, int maxHistory = 10) : 
            base( (float m, Vector2 x, Vector2 b) => m * x + b, 
                smoothness, maxHistory) { }
    }
}
