using System;

namespace Vclient
{
	/// <summary>
	/// Where the manager runs. Its host and port come from the MIROBEX_MANAGER environment
	/// variable, "host:port" (port 443 when left out); unset, the manager is localhost:443.
	/// </summary>
	public static class ServerInfo
	{
		public const string ManagerSetting = "MIROBEX_MANAGER";

		public static ServerType serverType = ServerType.RM_PRO;

		public static void setServerType(ServerType aType)
		{
			serverType = aType;
		}

		public static string IPAddress
		{
			get
			{
				string setting = Setting();
				int colon = setting.LastIndexOf(':');
				return (colon < 0 ? setting : setting.Substring(0, colon)).Trim('[', ']');
			}
		}

		public static int Port
		{
			get
			{
				string setting = Setting();
				int colon = setting.LastIndexOf(':');
				return colon < 0 || setting.EndsWith("]") ? 443 : int.Parse(setting.Substring(colon + 1));
			}
		}

		private static string Setting()
		{
			string setting = Environment.GetEnvironmentVariable(ManagerSetting);
			return string.IsNullOrWhiteSpace(setting) ? "localhost" : setting.Trim();
		}
	}
}
