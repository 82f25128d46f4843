using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Vclient
{
	/// <summary>
	/// Where sound goes; the settings picker lists them in this order.
	/// </summary>
	public enum AudioOutputMode
	{
		AutomaticSelect = 0,
		Handset = 1,
		SpeakerPhone = 2,
		Bluetooth = 3,
		Automatic = AutomaticSelect, AUTO = AutomaticSelect,
		Earpiece = Handset, EAR_PHONE = Handset, HEADSET = Handset, AUDIO_OUTPUT_MODE_HANDSET = Handset,
		SPEAKER_PHONE = SpeakerPhone, AUDIO_OUTPUT_MODE_SPEAKERPHONE = SpeakerPhone,
		BLUETOOTH = Bluetooth
	}

	public interface IVSettings
	{
		string DeviceId { get; set; }
		string DeviceToken { get; set; }
		string HardwareToken { get; set; }
		string Email { get; set; }
		string Password { get; set; }
		string Name { get; set; }
		string RoomKey { get; set; }
		string ProxyHost { get; set; }
		string ProxyPort { get; set; }
		string CollapsedGroups { get; set; }
		bool ShowOfflineContacts { get; set; }
		bool ShowContactPictures { get; set; }
		bool IsRingtoneEnabled { get; set; }
		bool IsUDPEnabled { get; set; }
		bool IsUDPSetByUser { get; set; }
		bool IsP2PEnabled { get; set; }
		bool IsP2PSetByUser { get; set; }
		bool IsNetworkHealthEnabled { get; set; }
		bool IsVideoLargeResolutionEnabled { get; set; }
		bool IsEnhancedCameraEnabled { get; set; }
		bool IsEnhancedCameraManuallySet { get; set; }
		bool IsMaxSnapshotResEnabled { get; set; }
		bool IsQRButtonEnabled { get; set; }
		bool IsQRButtonEnabledManuallySet { get; set; }
		bool IsShowEditButtonEnabled { get; set; }
		bool IsShowEditButtonStateSet { get; set; }
		bool IsShowSnapshotsAutomatically { get; set; }
		bool IsShowSnapshotsAutoStateSet { get; set; }
		bool IsTaskListAutoAudioEnabled { get; set; }
		bool IsTranslateChatEnabled { get; set; }
		bool IsUSBVideoEnabled { get; set; }
		bool IsUploadNewContentToDailyFolder { get; set; }
		bool IsVisionARAutostartEnabled { get; set; }
		int InfoMessageDuration { get; set; }
		AudioOutputMode AudioOutputMode { get; set; }
		void SaveSettings();
	}

	/// <summary>
	/// Settings kept as JSON in a file of the folder named by MIROBEX_SETTINGS_DIR, or else of
	/// "MiroBex" in the user's application data folder. load(true) gives this machine's file,
	/// load(false) and load() the user's. A file is read once; later loads share that object.
	/// </summary>
	public class VSettings : IVSettings
	{
		public const string FolderSetting = "MIROBEX_SETTINGS_DIR";

		private static Dictionary<string, VSettings> s_loaded = new Dictionary<string, VSettings>();
		private string m_path;

		public string DeviceId { get; set; }
		public string DeviceToken { get; set; }
		public string HardwareToken { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string Name { get; set; }
		public string RoomKey { get; set; }
		public string ProxyHost { get; set; }
		public string ProxyPort { get; set; }
		public string CollapsedGroups { get; set; }
		public bool ShowOfflineContacts { get; set; } = true;
		public bool ShowContactPictures { get; set; } = true;
		public bool IsRingtoneEnabled { get; set; } = true;
		public bool IsUDPEnabled { get; set; }
		public bool IsUDPSetByUser { get; set; }
		public bool IsP2PEnabled { get; set; }
		public bool IsP2PSetByUser { get; set; }
		public bool IsNetworkHealthEnabled { get; set; }
		public bool IsVideoLargeResolutionEnabled { get; set; }
		public bool IsEnhancedCameraEnabled { get; set; }
		public bool IsEnhancedCameraManuallySet { get; set; }
		public bool IsMaxSnapshotResEnabled { get; set; }
		public bool IsQRButtonEnabled { get; set; }
		public bool IsQRButtonEnabledManuallySet { get; set; }
		public bool IsShowEditButtonEnabled { get; set; }
		public bool IsShowEditButtonStateSet { get; set; }
		public bool IsShowSnapshotsAutomatically { get; set; }
		public bool IsShowSnapshotsAutoStateSet { get; set; }
		public bool IsTaskListAutoAudioEnabled { get; set; }
		public bool IsTranslateChatEnabled { get; set; }
		public bool IsUSBVideoEnabled { get; set; }
		public bool IsUploadNewContentToDailyFolder { get; set; }
		public bool IsVisionARAutostartEnabled { get; set; }
		public int InfoMessageDuration { get; set; } = 3;
		public AudioOutputMode AudioOutputMode { get; set; }

		public static IVSettings load()
		{
			return load(false);
		}

		public static IVSettings load(bool windows_local)
		{
			string folder = Environment.GetEnvironmentVariable(FolderSetting);
			if (string.IsNullOrEmpty(folder))
			{
				folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiroBex");
			}
			string path = Path.Combine(folder, windows_local ? "vclient.local.settings" : "vclient.settings");
			lock (s_loaded)
			{
				VSettings settings;
				if (!s_loaded.TryGetValue(path, out settings))
				{
					settings = new VSettings();
					settings.m_path = path;
					if (File.Exists(path))
					{
						JsonConvert.PopulateObject(File.ReadAllText(path), settings);
					}
					s_loaded[path] = settings;
				}
				return settings;
			}
		}

		public void SaveSettings()
		{
			lock (s_loaded)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(m_path));
				File.WriteAllText(m_path, JsonConvert.SerializeObject(this, Formatting.Indented));
			}
		}
	}
}
