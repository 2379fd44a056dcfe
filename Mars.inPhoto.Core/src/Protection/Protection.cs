using Guardant;
using Mars.Common.Logging;

namespace Mars.inPhoto.Core.Protection
{
	/// <summary>
	/// Whether this copy runs as a demo, and the code its dongle must answer to.
	/// </summary>
	public static class ProtectionStatus
	{
		public static bool DemoMode { get; set; }
		public static uint AppCode { get; set; }
	}

	public static class GuardantCheck
	{
		/// <summary>
		/// Looks for the product's dongle: a key clears demo mode, no key leaves it on. Returns
		/// whether the program goes on.
		/// </summary>
		public static bool Handle()
		{
			var status = GrdApi.Find(ProtectionStatus.AppCode);
			if (status == GrdApi.Ok)
			{
				ProtectionStatus.DemoMode = false;
			}
			else
			{
				Log.WarnFormat("No Guardant key found (status {0}): running in demo mode", status);
			}
			return true;
		}
	}
}
