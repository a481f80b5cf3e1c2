#pragma warning disable 1591

using System.Runtime.CompilerServices;
using Android.Runtime;

namespace GalvaFen.Droid {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute() {
			}
		}
		
		public class Boolean {
			
			// aapt resource value: 0x7f010000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f010001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f010002
			public const int config_materialPreferenceIconSpaceReserved = 2130968578;
			
			// aapt resource value: 0x7f010003
			public const int mtrl_btn_textappearance_all_caps = 2130968579;
			
			static Boolean() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Boolean() {
			}
		}

		public partial class Color
		{
			static Color ()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
			}

			private Color ()
			{
			}
		}
		
		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int exclamation = 2131230720;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
		
		public partial class Layout
		{
			// aapt resource value: 0x7f0c0000
			public const int Tabbar = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int Toolbar = 2131492865;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
		
		public partial class Style {
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Style() {
			}
		}
		
		public partial class Styleable
		{
			private Styleable()
			{
			}
		}

		public partial class Xml
		{
			// aapt resource value: 0x7f130000
			public const int image_share_filepaths = 2131951616;
			
			// aapt resource value: 0x7f130001
			public const int xamarin_essentials_fileprovider_file_paths = 2131951617;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
