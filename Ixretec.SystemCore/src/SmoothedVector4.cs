/*
 * Supplies SmoothedValue<Vector4> with m * x + b, a float-scaled vector plus another; defaults
 * 0.5, 10.
 */
using UnityEngine;

namespace Ixretec.SystemCore
{
    public class SmoothedVector4 : SmoothedValue<Vector4>
    {
        public SmoothedVector4(float smoothness = 0.5f, int maxHistory = 10) : 
            base( (float m, Vector4 x, Vector4 b) => m * x + b, 
                smoothness, maxHistory) { }
    }
}
