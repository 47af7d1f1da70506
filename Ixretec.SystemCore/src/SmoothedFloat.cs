/*
 * Supplies SmoothedValue<float> with the float operation m * x + b; defaults smoothness 0.5,
 * history 10.
 */
namespace Ixretec.SystemCore
{
    public class SmoothedFloat : SmoothedValue<float>
    {
        public SmoothedFloat(float smoothness = 0.5f, int maxHistory = 10) : 
            base( (float m, float x, float b) => m * x + b, 
                smoothness, maxHistory) { }
    }
}
