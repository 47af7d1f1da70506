/*
 * Supplies SmoothedValue<Vector3> with m * x + b, a float-scaled vector plus another; defaults
 * 0.5, 10.
 */
using UnityEngine;

namespace Ixretec.SystemCore
{
    public class SmoothedVector3 : SmoothedValue<Vector3>
    {
        public SmoothedVector3(float smoothness = 0.5f, int maxHistory = 10) : 
            base( (float m, Vector3 x, Vector3 b) => m * x + b, 
                smoothness, maxHistory) { }
    }
}
