namespace Ixretec.SystemCoreSerialize
{
    /// <summary>
    /// Holds the Ixretec.SystemCoreSerialize namespace that Tile.UnitsAndHistory.cs imports; the save helpers
    /// themselves (SimplifyIO, BinaryReader, BinaryWriter) are in Ixretec.SystemCore.
    /// </summary>
    internal static class SystemCoreSerializeNamespace
    {
    }
}
