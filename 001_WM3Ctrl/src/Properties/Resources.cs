using System.Drawing;
using System.Resources;

namespace Allanor.WaveManager.ServiceController.Properties
{
	/// <summary>
	/// Images of the controller, read from Resources.resx.
	/// </summary>
	internal static class Resources
	{
		private static readonly ResourceManager resourceManager = new("Allanor.WaveManager.ServiceController.Properties.Resources", typeof(Resources).Assembly);

		internal static Bitmap logo => (Bitmap)resourceManager.GetObject("logo");
	}
}
