/*
 * The public entry point to licensing, which checks code signatures before handing out a job.
 * GetDefaultJob validates the calling assembly and the assemblies holding the Dynamic licensing
 * types. Then, under a lock, it reuses one LicensingCoreJob wrapper and points it at a new inner
 * job. Finish drops that wrapper and shuts down the Dynamic side.
 */
using System.Reflection;
using Agilent.Cdf.Api.Security;
using Agilent.Cdf.Core.Licensing.Dynamic;

namespace Agilent.Cdf.Core.Licensing
{
	/// <summary>
	/// Provides the application with access to the licensing system.
	/// </summary>
	public static class LicensingCore
	{
		/// <summary>
		/// The one shared wrapper: created on first use and cleared by Finish.
		/// </summary>
		private static LicensingCoreJob currentJob;

		private static readonly object Lock = new object();

		public static LicensingCoreJob GetDefaultJob(string licensingFolder, LicensingCoreGetVendorDefinedHostIdCallback getVendorDefinedHostId, LicensingCoreCheckSignatureCallback checkSignature)
		{
			// Each call throws SecurityException on failure, so no job is obtained unless all
			// three checks pass; these checks run outside the lock.
			ValidateSignature.ValidateAssembly(Assembly.GetCallingAssembly(), ValidateSignature.ValidationType.caller);
			ValidateSignature.ValidateAssembly(typeof(Dynamic.LicensingCore).Assembly, ValidateSignature.ValidationType.callee);
			ValidateSignature.ValidateAssembly(typeof(Dynamic.LicensingCoreJob).Assembly, ValidateSignature.ValidationType.callee);
			lock (Lock)
			{
				if (currentJob == null)
				{
					currentJob = new LicensingCoreJob();
				}

				// The inner job is replaced on every call, so every earlier reference to this
				// wrapper now forwards to the new job.
				currentJob.realJob = Dynamic.LicensingCore.GetDefaultJob(licensingFolder, getVendorDefinedHostId, checkSignature);
				return currentJob;
			}
		}

		public static bool Initialized
		{
			get
			{
				return Dynamic.LicensingCore.Initialized;
			}
		}

		public static void Finish()
		{
			lock (Lock)
			{
				currentJob = null;
			}

			// This runs outside the lock, after the wrapper has been cleared.
			Dynamic.LicensingCore.Finish();
		}
	}
}
