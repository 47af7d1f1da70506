/*
 * Exposes a step count that is readable anywhere but writable only inside this assembly.
 */
namespace WelmeZa.GameCore
{
    public partial class InfoGlobals
    {
        /// <summary>
        /// Holds zero until code in this assembly assigns it.
        /// </summary>
        public int MOVEMENT_PREVIEW_STEPS { get; internal set; }
    }
}
