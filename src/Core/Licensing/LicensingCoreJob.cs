/*
 * A public wrapper around Dynamic.LicensingCoreJob: every member forwards to realJob, which
 * LicensingCore.GetDefaultJob assigns. LicensingCore reuses a single wrapper, so a later
 * GetDefaultJob call redirects every holder of this object to the new inner job.
 */
using System;
using Agilent.Cdf.Core.Licensing.Dynamic;

namespace Agilent.Cdf.Core.Licensing
{
	public sealed class LicensingCoreJob : IDisposable
	{
		/// <summary>
		/// This must be assigned before any member is used; while it is null, each member throws
		/// NullReferenceException.
		/// </summary>
		internal Dynamic.LicensingCoreJob realJob;

		public LicensingCoreGetVendorDefinedHostIdCallback GetVendorDefinedHostId
		{
			get
			{
				return realJob.GetVendorDefinedHostId;
			}
		}

		public string LicenseSearchPath
		{
			get
			{
				return realJob.LicenseSearchPath;
			}
		}

		public event EventHandler<LicensingCoreConnectionEventArgs> ServerConnectionStatusChanged
		{
			add
			{
				realJob.ServerConnectionStatusChanged += value;
			}

			remove
			{
				realJob.ServerConnectionStatusChanged -= value;
			}
		}

		public void CheckIn(string feature)
		{
			realJob.CheckIn(feature);
		}

		public LicensingCoreCheckoutInformation CheckOut(string feature, string version, int count)
		{
			return realJob.CheckOut(feature, version, count);
		}

		public LicensingCoreCheckoutInformation CheckOut(string feature, string version, int count, int dupGroup)
		{
			return realJob.CheckOut(feature, version, count, dupGroup);
		}

		/// <summary>
		/// Disposes only the inner job; LicensingCore keeps this wrapper and attaches a new inner
		/// job on the next GetDefaultJob.
		/// </summary>
		public void Dispose()
		{
			realJob.Dispose();
		}

		/// <summary>
		/// Both TryCheckOut overloads return the inner job's result and pass its info through
		/// unchanged.
		/// </summary>
		public bool TryCheckOut(string feature, string version, int count, out LicensingCoreCheckoutInformation info)
		{
			return realJob.TryCheckOut(feature, version, count, out info);
		}

		public bool TryCheckOut(string feature, string version, int count, int dupGroup, out LicensingCoreCheckoutInformation info)
		{
			return realJob.TryCheckOut(feature, version, count, dupGroup, out info);
		}
	}
}
