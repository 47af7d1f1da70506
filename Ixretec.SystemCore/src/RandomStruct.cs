namespace Ixretec.SystemCore
{
    /////
    // Mark this object inside a "using(RandomTracker t = new RandomTracker()){ }" to ensure that the random seed is not changed during the scope. 
    // Because editors can change it asynchronously sometimes.
    public struct RandomTracker : System.IDisposable
    {
        public static bool IsUnitTesting { get; set; } = false;
        static int inUse = 0;
        public static bool InUse { get { return IsUnitTesting && inUse > 0; } }

        public RandomTracker(string dummy)
        {
            inUse++;
        }

        public void Dispose()
        {
            inUse--;
        }
    }
#if !CRAFTING_TOOL
    [System.Serializable]
#endif
    public class Random
    {
        ulong mulSeed = 0;

        public Random(ulong ulSeed)
        {
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
            mulSeed = ulSeed;
        }

        public Random(int iSeed)
        {
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
            mulSeed = (ulong)iSeed;
        }

        /// <summary>
        /// Retrieves the current value of the random seed
        /// </summary>
        /// <returns>The random seed</returns>
        public ulong GetSeed()
        {
            return mulSeed;
        }

        /// <summary>
        /// DO NOT USE THIS UNLESS YOU ARE CERTAIN THAT YOU KNOW WHAT YOU ARE DOING
        /// </summary>
        public Random SetSeed(ulong ulNewValue)
        {
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
            mulSeed = ulNewValue;
            return this;
        }

        /// <summary>
        /// Moves the seed to the next value, and returns the new seed value
        /// </summary>
        public ulong NextSeed()
        {
            mulSeed = mulSeed * 1103515245 + 12345;
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
            return mulSeed;
        }


        /// <summary>
        /// Moves the seed to the next value, and returns a random value between 0 and iRange - 1
        /// </summary>
        public int Next(int iRange)
        {
            if (iRange == 0)
                return 0;

            return (int)((NextSeed() >> 16) % (ulong)iRange);
        }

        /// <summary>
        /// Gets the next random float between 0 - 1
        /// </summary>
        public float NextFloat()
        {
            return (NextSeed() & 0xFFFF) / (0xFFFF + 1.0f);
        }

        /// <summary>
        /// fMin is INCLUSIVE, fMax is EXCLUSIVE
        /// </summary>
        public float Range(float fMin, float fMax)
        {
            return (fMax - fMin) * this.NextFloat() + fMin;
        }

        /// <summary>
        /// Returns true with a chance of iPercent percent, else false
        /// </summary>
        public bool RandomPercent(int iPercent)
        {
            if (iPercent >= 100)
            {
                return true;
            }
            else if (iPercent == 0)
            {
                return false;
            }

            return Next(100) < iPercent;
        }
    }//Random
#if !CRAFTING_TOOL
    [System.Serializable]
#endif
    public struct RandomStruct
    {
        ulong mulSeed;

        public RandomStruct(ulong ulSeed)
        {
            mulSeed = ulSeed;
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
        }

        public RandomStruct(int iSeed)
        {
            mulSeed = (ulong)iSeed;
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
        }

        /// <summary>
        /// Retrieves the current value of the random seed
        /// </summary>
        /// <returns>The random seed</returns>
        public ulong GetSeed()
        {
            return mulSeed;
        }

        /// <summary>
        /// DO NOT USE THIS UNLESS YOU ARE CERTAIN THAT YOU KNOW WHAT YOU ARE DOING
        /// </summary>
        public void SetSeed(ulong ulNewValue)
        {
            mulSeed = ulNewValue;
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
        }

        /// <summary>
        /// Moves the seed to the next value, and returns the new seed value
        /// </summary>
        public ulong NextSeed()
        {
            mulSeed = mulSeed * 1103515245 + 12345;
            IxretecAssert.Assert(!RandomTracker.InUse, "Random seed changed unexpectedly");
            return mulSeed;
        }


        /// <summary>
        /// Moves the seed to the next value, and returns a random value between 0 and iRange - 1
        /// </summary>
        public int Next(int iRange)
        {
            if (iRange == 0)
                return 0;

            return (int)((NextSeed() >> 16) % (ulong)iRange);
        }

        /// <summary>
        /// Gets the next random float between 0 - 1
        /// </summary>
        public float NextFloat()
        {
            return (NextSeed() & 0xFFFF) / (0xFFFF + 1.0f);
        }

        /// <summary>
        /// fMin is INCLUSIVE, fMax is EXCLUSIVE
        /// </summary>
        public float Range(float fMin, float fMax)
        {
            return (fMax - fMin) * this.NextFloat() + fMin;
        }

        /// <summary>
        /// Returns true with a chance of iPercent percent, else false
        /// </summary>
        public bool RandomPercent(int iPercent)
        {
            if (iPercent >= 100)
            {
                return true;
            }
            else if (iPercent == 0)
            {
                return false;
            }

            return Next(100) < iPercent;
        }
    }//RandomStruct
}
