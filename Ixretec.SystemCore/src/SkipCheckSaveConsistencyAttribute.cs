using System;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// Marks a field that the save consistency check (Game.testSaveConsistency) leaves out of its
    /// comparison.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SkipCheckSaveConsistencyAttribute : Attribute
    {
    }
}
