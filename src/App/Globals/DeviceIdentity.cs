/*
 * Collects hardware and system details into one Base64 string and derives a device ID from that
 * string or from the platform's unique identifier. The constructor builds the info string first,
 * then on iOS and Android hashes SystemInfo.deviceUniqueIdentifier with DigestHelper.HashText, and
 * on every other platform hashes the info string itself. The static helpers read CPU details and
 * frequencies from Linux system files only on Android, and fall back to SystemInfo or an empty
 * string on other platforms or when a read fails. Both instance values are set only in the
 * constructor.
 */
using System;
using System.Text;
using Configuration;
using LightmapTransfer;
using AppControl;
using UnityEngine;
using Object = UnityEngine.Object;

namespace App.Globals
{
    public class DeviceIdentity
    {
        /// <summary>
        /// Hashed ID, set once in the constructor.
        /// </summary>
        private string deviceId;

        /// <summary>
        /// Base64 of the UTF-8 query-style string from BuildDeviceInfo.
        /// </summary>
        private string deviceInfo;

        public DeviceIdentity()
        {
            // The info must be set before the switch, because the default branch hashes
            // GetDeviceInfo.
            this.SetDeviceInfo(this.BuildDeviceInfo());
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.Android:
                    this.SetDeviceId(DigestHelper.HashText(SystemInfo.deviceUniqueIdentifier));
                    break;
                // PS3 and XBOX360 share the default branch with every unlisted platform.
                case RuntimePlatform.PS3:
                case RuntimePlatform.XBOX360:
                default:
                    this.SetDeviceId(DigestHelper.HashText(this.GetDeviceInfo()));
                    break;
            }
        }

        public string GetDeviceId()
        {
            return this.deviceId;
        }

        private void SetDeviceId(string value)
        {
            this.deviceId = value;
        }

        public string GetDeviceInfo()
        {
            return this.deviceInfo;
        }

        private void SetDeviceInfo(string value)
        {
            this.deviceInfo = value;
        }

        /// <summary>
        /// On Android replaces processorType with five /proc/cpuinfo fields joined by ';' in the
        /// fixed order implementer;architecture;variant;part;revision. A missing field stays empty,
        /// so positions stay fixed: a file holding only a "CPU part" line gives ";;;value;". When a
        /// key appears once per core, the last line wins. If the read fails, the error is logged
        /// and processorType is returned.
        /// </summary>
        public static string GetCpuInfo()
        {
            string cpuInfo = SystemInfo.processorType;
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/proc/cpuinfo";
                string content = Global.ReadTextFile2(path);
                if (content == null)
                {
                    Global.LogErrorMessage("could not read cpu info.", null);
                }
                else
                {
                    string implementer = string.Empty;
                    string architecture = string.Empty;
                    string variant = string.Empty;
                    string part = string.Empty;
                    string revision = string.Empty;
                    // Splits on '\n' only; a trailing '\r' is removed later by the Trim in
                    // ParseValue.
                    string[] lines = content.Split(new char[]
					{
						'\n'
					});
                    string[] array = lines;
                    for (int i = 0; i < array.Length; i++)
                    {
                        string line = array[i];
                        if (line.StartsWith("CPU implementer"))
                        {
                            implementer = DeviceIdentity.ParseValue(line);
                        }
                        else if (line.StartsWith("CPU architecture"))
                        {
                            architecture = DeviceIdentity.ParseValue(line);
                        }
                        else if (line.StartsWith("CPU variant"))
                        {
                            variant = DeviceIdentity.ParseValue(line);
                        }
                        else if (line.StartsWith("CPU part"))
                        {
                            part = DeviceIdentity.ParseValue(line);
                        }
                        else if (line.StartsWith("CPU revision"))
                        {
                            revision = DeviceIdentity.ParseValue(line);
                        }
                    }
                    cpuInfo = string.Concat(new string[]
					{
						implementer,
						";",
						architecture,
						";",
						variant,
						";",
						part,
						";",
						revision
					});
                }
            }
            return cpuInfo;
        }

        /// <summary>
        /// On Android returns the file content as read, and an empty string elsewhere or when the
        /// read fails.
        /// </summary>
        public static string GetCpuFrequencyMax()
        {
            string frequency = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
                string content = Global.ReadTextFile2(path);
                if (content == null)
                {
                    Global.LogErrorMessage("could not read cpu frequency.", null);
                }
                else
                {
                    frequency = content;
                }
            }
            return frequency;
        }

        /// <summary>
        /// Reads only cpu0, with the same empty-string fallback as GetCpuFrequencyMax.
        /// </summary>
        public static string GetCpuFrequencyCurrent()
        {
            string frequency = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                string path = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";
                string content = Global.ReadTextFile2(path);
                if (content == null)
                {
                    Global.LogErrorMessage("could not read current cpu frequency.", null);
                }
                else
                {
                    frequency = content;
                }
            }
            return frequency;
        }

        /// <summary>
        /// On iOS a non-empty PlayerPrefs "platform" value replaces SystemInfo.deviceModel.
        /// </summary>
        public static string GetDeviceModel()
        {
            string model = SystemInfo.deviceModel;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                string platform = PlayerPrefs.GetString("platform");
                if (!string.IsNullOrEmpty(platform))
                {
                    model = platform;
                }
            }
            return model;
        }

        /// <summary>
        /// Builds "U1&amp;MODEL=...&amp;DEVICE=..." and returns it as Base64 of its UTF-8 bytes.
        /// MAC addresses are joined with '/', so two addresses a and b give "a/b", and a null array
        /// leaves MAC empty.
        /// </summary>
        private string BuildDeviceInfo()
        {
            string str = string.Empty;
            string[] array = AssetLoader.GetMacAddresses();
            if (array != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    str += array[i];
                    if (i < array.Length - 1)
                    {
                        str += "/";
                    }
                }
            }
            // An object[] is used so that the numeric and bool fields go through ToString;
            // booleans appear as "True" or "False".
            string info = string.Concat(new object[]
			{
				"U1&MODEL=",
				DeviceIdentity.GetDeviceModel(),
				"&OS=",
				SystemInfo.operatingSystem,
				"&CPU=",
				DeviceIdentity.GetCpuInfo(),
				"&CPU_COUNT=",
				SystemInfo.processorCount,
				"&CPU_FREQ=",
				DeviceIdentity.GetCpuFrequencyMax(),
				"&SYS_MEM=",
				SystemInfo.systemMemorySize,
				"&VIDEO_MEMSIZE=",
				SystemInfo.graphicsMemorySize,
				"&VIDEO=",
				SystemInfo.graphicsDeviceName,
				"&GFX_VENDOR=",
				SystemInfo.graphicsDeviceVendor,
				"&GFX_DEVICEID=",
				SystemInfo.graphicsDeviceID,
				"&GFX_VENDORID=",
				SystemInfo.graphicsDeviceVendorID,
				"&GFX_APIVERSION=",
				SystemInfo.graphicsDeviceVersion,
				"&GFX_SHADERVERSION=",
				SystemInfo.graphicsShaderLevel,
				"&GFX_CAP_SHADOWS=",
				SystemInfo.supportsShadows,
				"&GFX_CAP_RENDERTEX=",
				SystemInfo.supportsRenderTextures,
				"&GFX_CAP_IMAGEFX=",
				SystemInfo.supportsImageEffects,
				"&MAC=",
				str,
				"&DEVICE=",
				SystemInfo.deviceUniqueIdentifier
			});
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(info));
        }

        /// <summary>
        /// Returns the trimmed text after the first colon, so "CPU variant\t: 0x1" gives "0x1"; a
        /// line with no colon gives an empty string.
        /// </summary>
        private static string ParseValue(string line)
        {
            string result = string.Empty;
            int index = line.IndexOf(':');
            if (index >= 0)
            {
                result = line.Substring(index + 1);
                result = result.Trim();
            }
            return result;
        }
    }

    /// <summary>
    /// Binds a caller-chosen KeyCode with repeated set to false.
    /// </summary>
    public class KeyInput : KeyBindingBase
    {
        public KeyInput(KeyCode key)
        {
            this.key = key;
            this.repeated = false;
        }
    }
}
