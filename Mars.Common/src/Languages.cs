using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Mars.Common
{
	/// <summary>
	/// The user interface languages: English and each culture that has a satellite folder beside
	/// the program.
	/// </summary>
	public static class Languages
	{
		private static readonly List<CultureInfo> list = new List<CultureInfo>();
		private static CultureInfo selected = CultureInfo.GetCultureInfo("en");

		public static void LoadList()
		{
			list.Clear();
			list.Add(CultureInfo.GetCultureInfo("en"));
			foreach (var dir in Directory.GetDirectories(Application.StartupPath))
			{
				var culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(c => c.Name == Path.GetFileName(dir) && c.Name != "");
				if (culture != null && Directory.GetFiles(dir, "*.resources.dll").Any())
					list.Add(culture);
			}
		}

		public static IEnumerable<CultureInfo> GetList()
		{
			return list;
		}

		/// <summary>
		/// Setting it makes it the user interface culture of this thread and of those that call
		/// AdjustCurrentThreadCulture.
		/// </summary>
		public static string SelectedId
		{
			get { return selected.Name; }
			set
			{
				selected = CultureInfo.GetCultureInfo(value);
				AdjustCurrentThreadCulture();
			}
		}

		public static void AdjustCurrentThreadCulture()
		{
			Thread.CurrentThread.CurrentUICulture = selected;
		}
	}
}
