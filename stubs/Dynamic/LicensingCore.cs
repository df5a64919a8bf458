// Stand-in for the licensing engine's LicensingCore, which can't be had here: it only holds the
// default job that GetDefaultJob creates, until Finish.
namespace Agilent.Cdf.Core.Licensing.Dynamic
{
	public delegate string LicensingCoreGetVendorDefinedHostIdCallback();

	public delegate bool LicensingCoreCheckSignatureCallback(string path);

	public static class LicensingCore
	{
		private static LicensingCoreJob defaultJob;

		public static bool Initialized
		{
			get
			{
				return defaultJob != null;
			}
		}

		public static LicensingCoreJob GetDefaultJob(string licensingFolder, LicensingCoreGetVendorDefinedHostIdCallback getVendorDefinedHostId, LicensingCoreCheckSignatureCallback checkSignature)
		{
			defaultJob = new LicensingCoreJob(licensingFolder, getVendorDefinedHostId);
			return defaultJob;
		}

		public static void Finish()
		{
			defaultJob = null;
		}
	}
}
