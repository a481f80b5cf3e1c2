using System.Runtime.CompilerServices;
using Android.Runtime;

namespace GalvaFen.Droid {
	[System.CodeDom.Compiler.GeneratedCode ("Xamarin.Android.Build.Tasks", "13.1.0.5")]
	public partial class Resource {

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
	}
}
