// Stand-in for the pendant's resource manager: texts by key, and images embedded in the assembly.
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace DRAVEVIO.Robotics.Tps.Resources
{
	public class TpsResourceManager : ResourceManager
	{
		public TpsResourceManager(string baseName, Assembly assembly) : base(baseName, assembly) { }

		/// <summary>The embedded image whose resource name ends with name.</summary>
		public Image GetImage(string name)
		{
			string resource = MainAssembly.GetManifestResourceNames().First(n => n.EndsWith(name));
			return Image.FromStream(MainAssembly.GetManifestResourceStream(resource));
		}
	}
}
