using System.Collections.Generic;

namespace Ixretec.SystemCore
{
    /// <summary>
    /// Shared ordering of the sorted collections (SetList, DictionaryList): enums by their
    /// underlying value, other types by IComparable.
    /// </summary>
    public static class IxretecComparer<T>
    {
        public static readonly IComparer<T> Default = Comparer<T>.Default;
    }
}
