// Stand-in for the licensing engine's job and its licence server, which can't be had here: every
// checkout is refused, so nothing is ever checked out and no server connection exists.
using System;
using System.Security;

namespace Agilent.Cdf.Core.Licensing.Dynamic
{
	public class LicensingCoreConnectionEventArgs : EventArgs
	{
	}

	public class LicensingCoreCheckoutInformation
	{
	}

	public class LicensingCoreJob : IDisposable
	{
		internal LicensingCoreJob(string licenseSearchPath, LicensingCoreGetVendorDefinedHostIdCallback getVendorDefinedHostId)
		{
			this.LicenseSearchPath = licenseSearchPath;
			this.GetVendorDefinedHostId = getVendorDefinedHostId;
		}

#pragma warning disable CS0067 // No server connection exists here, so the event is never raised.
		public event EventHandler<LicensingCoreConnectionEventArgs> ServerConnectionStatusChanged;
#pragma warning restore CS0067

		public LicensingCoreGetVendorDefinedHostIdCallback GetVendorDefinedHostId { get; private set; }

		public string LicenseSearchPath { get; private set; }

		public void CheckIn(string feature)
		{
		}

		public LicensingCoreCheckoutInformation CheckOut(string feature, string version, int count)
		{
			throw new SecurityException("The licence server refused feature " + feature);
		}

		public LicensingCoreCheckoutInformation CheckOut(string feature, string version, int count, int dupGroup)
		{
			return this.CheckOut(feature, version, count);
		}

		public bool TryCheckOut(string feature, string version, int count, out LicensingCoreCheckoutInformation info)
		{
			info = null;
			return false;
		}

		public bool TryCheckOut(string feature, string version, int count, int dupGroup, out LicensingCoreCheckoutInformation info)
		{
			return this.TryCheckOut(feature, version, count, out info);
		}

		public void Dispose()
		{
		}
	}
}
