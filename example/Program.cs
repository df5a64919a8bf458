/*
 * Checks out the feature named by args[1] from licence folder args[0], printing any
 * SecurityException refusal; Finish runs regardless.
 */
using System;
using System.Security;
using Agilent.Cdf.Core.Licensing;

// Usage: dotnet run --project example -- FOLDER FEATURE
try
{
	LicensingCoreJob job = LicensingCore.GetDefaultJob(args[0], () => Environment.MachineName, null);
	job.CheckOut(args[1], "1.0", 1);
	Console.WriteLine("Checked out " + args[1]);
}
catch (SecurityException e)
{
	Console.WriteLine("Refused: " + e.Message);
}
finally
{
	LicensingCore.Finish();
}
