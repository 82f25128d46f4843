namespace MiroBex.Droid
{
	public partial class OTAUpdater
	{
		/// <summary>
		/// The installed package's apk, under the server's support files (App.s_userRecord.baseUrl + this).
		/// </summary>
		private string getApkDownloadUrl()
		{
			return "/supportfiles/" + Android.App.Application.Context.PackageName + ".apk";
		}
	}
}
