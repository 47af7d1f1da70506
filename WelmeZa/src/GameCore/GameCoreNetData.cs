namespace WelmeZa.GameCore
{
    /// <summary>
    /// Base of each game object's NetworkData: the plain fields that are saved and synchronised.
    /// A field is streamed by the DirtyType value of the same name (see GameCoreObject).
    /// </summary>
    public class GameCoreNetData
    {
    }
}
