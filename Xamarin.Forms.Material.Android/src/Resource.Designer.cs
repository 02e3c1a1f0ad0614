#pragma warning disable 1591
namespace Xamarin.Forms.Material.Android
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		public partial class Color
		{
			private Color()
			{
			}
		}
		
		public partial class Style {
			
			private Style() {
			}
		}

		public partial class Styleable
		{
			private Styleable ()
			{
			}
		}
	}
}
#pragma warning restore 1591
