// Stand-in for the Unity engine's Application and SystemInfo: plain values of a standalone player.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application
    {
        /// <summary>
        /// Returns only player values, picked by the host operating system; Unity returns the
        /// editor values when running inside the editor.
        /// </summary>
        public static RuntimePlatform platform
        {
            get
            {
                if (System.OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (System.OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isEditor { get { return false; } }

        public static string unityVersion { get { return "stand-in"; } }
    }

    public enum DeviceType
    {
        Desktop = 3,
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return System.Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        /// <summary>
        /// Gives the architecture name, such as X64, where Unity gives the processor's model name.
        /// </summary>
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string graphicsDeviceName { get { return "none"; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static string graphicsDeviceVersion { get { return "none"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
    }
}
