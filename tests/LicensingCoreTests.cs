/*
 * Tests the wrapper LicensingCore and LicensingCoreJob over the Dynamic engine stub. The wrapper's
 * GetDefaultJob must refuse this unsigned test assembly, naming its file, and leave Initialized
 * false. The other tests set up the engine directly and check that the wrapper reads its state and
 * forwards to its job. The engine's default job is static, so those tests end with Finish to clear
 * it.
 */
using System;
using System.IO;
using System.Security;
using Agilent.Cdf.Core.Licensing;
using Xunit;
using Engine = Agilent.Cdf.Core.Licensing.Dynamic;

namespace Agilent.Cdf.Tests
{
	/// <summary>
	/// Every test that touches LicensingCore's static state stands here, so none run in parallel.
	/// </summary>
	public class LicensingCoreTests
	{
		private static readonly Engine.LicensingCoreGetVendorDefinedHostIdCallback HostId = () => "host";

		/// <summary>
		/// Joins a wrapper to the engine's job the way GetDefaultJob does, behind its signature check.
		/// </summary>
		private static LicensingCoreJob JoinedJob()
		{
			// Setting realJob directly skips the signature check that makes the wrapper's
			// GetDefaultJob throw here.
			return new LicensingCoreJob { realJob = Engine.LicensingCore.GetDefaultJob("licences", HostId, null) };
		}

		[Fact]
		public void GetDefaultJobRefusesTheUnsignedCaller()
		{
			SecurityException e = Assert.Throws<SecurityException>(() => LicensingCore.GetDefaultJob("licences", HostId, null));

			Assert.Contains(Path.GetFileName(typeof(LicensingCoreTests).Assembly.Location), e.Message);
			Assert.False(LicensingCore.Initialized);
		}

		[Fact]
		public void InitializedFollowsTheEngineUntilFinish()
		{
			Engine.LicensingCore.GetDefaultJob("licences", HostId, null);
			Assert.True(LicensingCore.Initialized);

			LicensingCore.Finish();
			Assert.False(LicensingCore.Initialized);
		}

		[Fact]
		public void CheckOutIsRefused()
		{
			LicensingCoreJob job = JoinedJob();
			Engine.LicensingCoreCheckoutInformation info;

			// The stub engine throws on every CheckOut, so both overloads, with or without
			// dupGroup, must pass its SecurityException through.
			Assert.Throws<SecurityException>(() => job.CheckOut("feature", "1.0", 1));
			Assert.Throws<SecurityException>(() => job.CheckOut("feature", "1.0", 1, 2));
			Assert.False(job.TryCheckOut("feature", "1.0", 1, out info));
			Assert.Null(info);
			Assert.False(job.TryCheckOut("feature", "1.0", 1, 2, out info));
			Assert.Null(info);
			LicensingCore.Finish();
		}

		[Fact]
		public void JobForwardsToTheEngineJob()
		{
			LicensingCoreJob job = JoinedJob();
			EventHandler<Engine.LicensingCoreConnectionEventArgs> handler = (sender, e) => { };

			Assert.Equal("licences", job.LicenseSearchPath);
			// Assert.Same needs the very same delegate instance, which shows the wrapper returns
			// the engine job's own callback.
			Assert.Same(HostId, job.GetVendorDefinedHostId);
			job.ServerConnectionStatusChanged += handler;
			job.ServerConnectionStatusChanged -= handler;
			job.CheckIn("feature");
			job.Dispose();
			LicensingCore.Finish();
		}
	}
}
