using System.Configuration;
using System.IO;
using Mars.Common;

namespace Mars.inPhoto.Core
{
	/// <summary>
	/// What the start of the program needs to know about it.
	/// </summary>
	public class ApplicationInformation
	{
		/// <summary>
		/// The code the product's dongle answers to.
		/// </summary>
		public uint ProtectionCode
		{
			get { return 0x1D0F07; }
		}

		/// <summary>
		/// The settings files, named when unhandled exceptions are logged.
		/// </summary>
		public string[] ConfigFiles { get; private set; }

		public void Initialize()
		{
			AppInfo.Device = DeviceType.Desktop;
			ConfigFiles = new[]
			{
				ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath,
				Path.Combine(AppInfo.UserDataDir, "Voice.settings.xml"),
				Path.Combine(AppInfo.UserDataDir, "BackgroundCorrection.settings.xml")
			};
		}
	}
}
