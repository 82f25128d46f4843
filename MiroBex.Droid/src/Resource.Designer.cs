#pragma warning disable 1591

namespace MiroBex.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource
	{
		public partial class Style
		{
			
			// aapt resource value: 0x7f0f0000
			public const int MainTheme = 2131689472;
			
			static Style ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style ()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f070000
			public const int mr_collab_logo = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int myroom_logo = 2131165185;
			
			static Drawable ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable ()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f0c0000
			public const int ic_launcher_round = 2131492864;
			
			static Mipmap ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap ()
			{
			}
		}
	}
}
#pragma warning restore 1591
