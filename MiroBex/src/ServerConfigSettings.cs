/*
 * Wraps a string-to-string map of server configuration values and exposes typed getters over it.
 * Strings come back raw. Booleans are true only for a case-insensitive "true". Integers are parsed
 * as invariant-culture doubles and truncated. Camera width and height fall back to defaults and
 * are forced lower on Android 12. Most getters return whether the key exists and put the parsed
 * value in an out parameter.
 */
using Base;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MiroBex
{
    public class ServerConfigSettings
    {
        /// <summary>
        /// The setter replaces the whole map rather than merging into it. Every getter dereferences
        /// the map, so it must not be set to null.
        /// </summary>
        public Dictionary<string, string> Settings { set { m_configSettings = value; } }

        public int GetDefaultCameraWidth()
        {
            string value;
            int width = 720;
            // A missing key falls back to "720", and a non-numeric value also falls back to 720.
            // For example, "1280" gives 1280 and "abc" gives 720.
            value = m_configSettings.TryGetValue(DefaultCameraWidth, out value) ? value : "720";
            width = int.TryParse(value, out width) ? width : 720;

            // Override default camera width for Android 12
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.VersionString == "12")
            {
                width = 640;
                Logger.Log(LogSeverity.Info, LogCategory.Application, "GetDefaultCameraWidth: overriding default width for Android 12 - set to {0} ", width);
            }

            return width;
        }

        public int GetDefaultCameraHeight()
        {
            string value;
            int height = 480;
            // The same fallback as the width applies here with 480, for example "xyz" gives 480.
            value = m_configSettings.TryGetValue(DefaultCameraHeight, out value) ? value : "480";
            height = int.TryParse(value, out height) ? height : 480;

            // Override default camera height for Android 12
            if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.VersionString == "12")
            {
                height = 360;
                Logger.Log(LogSeverity.Info, LogCategory.Application, "GetDefaultCameraHeight: overriding default height for Android 12 - set to {0} ", height);
            }

            return height;
        }

        /// <summary>
        /// When the key is missing this returns false and value is null.
        /// </summary>
        public bool GetUpgradePopupStrategy(out string value)
        {
            return m_configSettings.TryGetValue(UPGRADEPOPUPSTRATEGY, out value);
        }

        public bool GetAboutBoxUpgradeStrategy(out string value)
        {
            return m_configSettings.TryGetValue(ABOUTBOXUPGRADESTRATEGY, out value);
        }

        public bool GetCheckForUpdateUrl(out string value)
        {
            return m_configSettings.TryGetValue(CHECKFORUPDATEURL, out value);
        }

        private bool GetBooleanValue(string key, out bool bvalue)
        {
            bvalue = false;
            string s;
            if (!m_configSettings.TryGetValue(key, out s))
            {
                return false;
            }
            // Only "true" in any letter case yields true, so "yes" or "1" give false while the
            // method still reports the key as present.
            bvalue = (s.ToLower().CompareTo("true") == 0) ? true : false;
            return true;
        }

        private void SetBooleanValue(string key, bool value)
        {
            // Writes the lowercase form that GetBooleanValue reads back.
            m_configSettings[key] = value ? "true" : "false";
        }

        private bool GetIntegerValue(string key, out int fvalue)
        {
            // When the key is missing this returns false and leaves fvalue as int.MinValue.
            fvalue = int.MinValue;
            Double fdvalue;
            string s;
            if (!m_configSettings.TryGetValue(key, out s))
            {
                return false;
            }
            // A non-numeric string throws FormatException instead of returning false. Numeric
            // strings are truncated toward zero, so "2.9" gives 2 and "-1.5" gives -1.
            fdvalue = Double.Parse(s, CultureInfo.InvariantCulture);
            fvalue = (int)fdvalue;
            return true;
        }

        public bool AllowUDP()
        {
            // A missing key and a non-"true" value both yield false, so callers cannot tell them
            // apart.
            bool bvalue = false;
            GetBooleanValue(DefaultAllowUDP, out bvalue);
            return bvalue;
        }

        public bool AllowP2P()
        {
            bool bvalue = false;
            GetBooleanValue(DefaultAllowP2P, out bvalue);
            return bvalue;
        }

        /// <summary>
        /// The return value reports whether the key exists, and bvalue carries the parsed setting.
        /// </summary>
        public bool GetAutoGrantAVControl(out bool bvalue)
        {
            return GetBooleanValue(AUTOGRANTAVCONTROL, out bvalue);
        }

        public bool GetAutoStartVideo(out bool bvalue)
        {
            return GetBooleanValue(AUTOSTARTVIDEO, out bvalue);
        }

        public bool GetAutoStartAudio(out bool bvalue)
        {
            return GetBooleanValue(AUTOSTARTAUDIO, out bvalue);
        }

        public bool GetDefaultCameraAPI(out int value)
        {
            return GetIntegerValue(DEFAULTCAMERAAPI, out value);
        }

        public bool GetAllowCameraAPISelection(out bool bValue)
        {
            return GetBooleanValue(ALLOWCAMERAAPISELECTION, out bValue);
        }

        /// <summary>
        /// The map starts empty, so getters called before Settings is assigned return their
        /// defaults, such as 720 by 480 for the camera.
        /// </summary>
        private Dictionary<string, string> m_configSettings = new Dictionary<string, string>();

        // Server Config file strings
        private const string UPGRADEPOPUPSTRATEGY = "UpgradePopupStrategy";
        private const string ABOUTBOXUPGRADESTRATEGY = "AboutBoxUpgradeStrategy";
        private const string CHECKFORUPDATEURL = "CheckForUpdateUrl";
        private const string AUTOGRANTAVCONTROL = "AutoGrantAVControl";
        private const string AUTOSTARTVIDEO = "AutoStartVideo";
        private const string AUTOSTARTAUDIO = "AutoStartAudio";
        private const string DEFAULTCAMERAAPI = "DefaultCameraApi";
        private const string ALLOWCAMERAAPISELECTION = "AllowCameraApiSelection";
        private const string DefaultCameraWidth = "DefaultCameraWidth";
        private const string DefaultCameraHeight = "DefaultCameraHeight";
        private const string DefaultAllowUDP = "DefaultAllowUDP";
        private const string DefaultAllowP2P = "DefaultAllowP2P";        
    }
}
