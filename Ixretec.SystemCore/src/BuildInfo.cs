namespace Ixretec.SystemCore
{
    using System;
    using System.Text;

    using UnityEngine;
    using UnityEngine.Rendering;

    /// <summary>
    /// Represents contextual information about the current devices hardware support.
    /// </summary>
    public static class BuildInfo
    {
        /// <summary>
        /// Determines whether the current device is running the Windows player or the Unity Editor on Windows.
        /// </summary>
        public static bool IsWindows
        {
            get
            {
                // Editor platforms count too, so checks behave the same in the Editor as in the
                // player on that OS.
                return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
            }
        }

        /// <summary>
        /// Determines whether the current device is running the macOS player or the Unity Editor on macOS.
        /// </summary>
        public static bool IsMac
        { 
            get
            {
                return Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor;
            }
        }

        /// <summary>
        /// Returns whether the build is running on Linux or not.
        /// </summary>
        public static bool IsLinux
        {
            get
            {
                return Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.LinuxEditor;
            }
        }

        /// <summary>
        /// Determines whether the Unity Editor is running (true) or is it a standalone application or demo (false)...
        /// </summary>
        public static bool IsEditor
        {
            get
            {
                return Application.isEditor;
            }
        }

        /// <summary>
        /// Returns a detailed overview of capabilities of a device. Useful for information dumps.
        /// </summary>
        /// <returns>A detailed overview of capabilities of a device.</returns>
        public static string GetSystemSummary()
        {
            var builder = new StringBuilder();

            // The leading blank line starts the dump on its own line when appended to a log entry.
            builder.AppendLine();
            builder.AppendLine("-------------------------------------- Device Properties ---------------------------------");
            builder.Append("Unity Version: ").Append(Application.unityVersion).AppendLine();
            builder.Append("Unity Platform: ").Append(Application.platform).AppendLine();
            builder.AppendLine();
            builder.Append("DeviceName: ").Append(SystemInfo.deviceName).AppendLine();
            builder.Append("DeviceType: ").Append(SystemInfo.deviceType).AppendLine();
            builder.Append("ProcessorType: ").Append(SystemInfo.processorType).AppendLine();
            builder.Append("OperatingSystem: ").Append(SystemInfo.operatingSystem).AppendLine();
            builder.Append("ProcessorCount: ").Append(SystemInfo.processorCount).AppendLine(); 
            // Unity reports systemMemorySize in megabytes, hence the MB suffix.
            builder.Append("SystemMemorySize: ").Append(SystemInfo.systemMemorySize).Append("MB").AppendLine();
            builder.AppendLine();
            builder.Append("GraphicsDeviceName: ").Append(SystemInfo.graphicsDeviceName).AppendLine();
            builder.Append("GraphicsDeviceVendor: ").Append(SystemInfo.graphicsDeviceVendor).AppendLine();
            builder.Append("GraphicsDeviceVersion: ").Append(SystemInfo.graphicsDeviceVersion).AppendLine();
            builder.Append("GraphicsMemorySize: ").Append(SystemInfo.graphicsMemorySize).Append("MB").AppendLine();
            builder.Append("GraphicsShaderLevel: ").Append(SystemInfo.graphicsShaderLevel).AppendLine();
            builder.Append("SupportsShadows: ").Append(SystemInfo.supportsShadows).AppendLine();
            builder.Append("SupportsComputeShader: ").Append(SystemInfo.supportsComputeShaders).AppendLine();
            builder.Append("------------------------------------------------------------------------------------------");

            return builder.ToString();
        }
    }
}
