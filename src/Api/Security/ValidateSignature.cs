/*
 * Checks that a file on disk carries a valid embedded signature from an accepted issuer and
 * publisher, and throws SecurityException when it does not. ValidateAssembly and ValidateBinary
 * both call ValidateFile and then remember each success in static caches, so a file that has
 * passed is not checked again. ValidateFile first asks WinVerifyTrust, through the nested WinTrust
 * helper, whether the embedded signature holds. It then reads the signer certificate and matches
 * its issuer and subject against two regular expressions. WinTrust builds the native file-info and
 * trust-data structures in unmanaged memory and frees that memory on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Agilent.Cdf.Api.Security
{
	internal static class ValidateSignature
	{
		/// <summary>
		/// The issuer string must contain this O= value; [.] matches only a literal period, and the
		/// pattern includes the surrounding double quotes.
		/// </summary>
		private static readonly Regex IssuerName = new Regex(
            @"O=""VeriSign, Inc[.]""",
			RegexOptions.CultureInvariant);

		/// <summary>
		/// The subject's O= value may be either alternative; Match searches the whole subject
		/// string, so other attributes around it do not matter.
		/// </summary>
		private static readonly Regex PublisherName = new Regex(
			@"O=""(Keysight Technologies, Inc[.]|Agilent Technologies, Incorporated)""",
			RegexOptions.CultureInvariant);

		/// <summary>
		/// Hash codes of assemblies that passed validation; a hash is added only after ValidateFile
		/// returns, so an assembly that failed is checked again on the next call.
		/// </summary>
		private static readonly List<int> ValidatedAssemblies = new List<int>();

		/// <summary>
		/// Paths that passed validation, compared case-insensitively so differing letter case
		/// counts as one entry; only the keys are used, and the values are null.
		/// </summary>
		private static readonly Dictionary<string, object> ValidatedBinaries =
			new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// A cached hash returns at once without touching the file; otherwise the file at
		/// assembly.Location is checked, and a failure propagates as SecurityException without
		/// caching.
		/// </summary>
		internal static void ValidateAssembly(Assembly assembly, ValidationType validationType)
		{
			int hash = assembly.GetHashCode();
			if (ValidatedAssemblies.Contains(hash))
			{
				return;
			}

			ValidateFile(assembly.Location);

			ValidatedAssemblies.Add(hash);
		}

		/// <summary>
		/// Caches by the path string itself, so one file reached through two different spellings of
		/// its path, such as relative and absolute, is validated twice.
		/// </summary>
		internal static void ValidateBinary(string path, ValidationType validationType)
		{
			if (ValidatedBinaries.ContainsKey(path))
			{
				return;
			}

			ValidateFile(path);
			ValidatedBinaries.Add(path, null);
		}

		/// <summary>
		/// Throws unless the pattern is found in actual and the matched text is at least 18
		/// characters long; filename and fieldName only shape the message.
		/// </summary>
		private static void ValidateField(string filename, string fieldName, Regex expected, string actual)
		{
			Match match = expected.Match(actual);
			if (!match.Success || match.Length < 18)
			{
				throw new SecurityException(
					string.Format(
						CultureInfo.InvariantCulture,
						"Cannot validate {0} for assembly: {1}",
						fieldName,
						filename));
			}
		}

		/// <summary>
		/// Two stages: WinVerifyTrust must accept the file, and then X509Certificate2(path) must
		/// read the signer certificate from it. Any failure becomes a SecurityException with the
		/// cause attached as the inner exception.
		/// </summary>
		private static void ValidateFile(string path)
		{
			Exception innerException = null;
			X509Certificate2 certificate = null;
			if (WinTrust.EmbeddedSignatureIsValid(path))
			{
				try
				{
					certificate = new X509Certificate2(path);
				}
				catch (CryptographicException e)
				{
					innerException = e;
					certificate = null;
				}
			}
			else
			{
				// With no arguments, Win32Exception takes the last Win32 error, which the
				// SetLastError import keeps from the WinVerifyTrust call.
				innerException = new Win32Exception();
			}

			string filename = Path.GetFileName(path);
			// Null here means either the trust check failed or the certificate could not be read.
			if (certificate == null)
			{
				throw new SecurityException(
					"File " + filename + " does not appear to be signed with a valid digital certificate",
					innerException);
			}

			// The issuer is checked before the subject, so a file failing both reports the issuer.
			ValidateField(filename, "issuer", IssuerName, certificate.Issuer);
			ValidateField(filename, "subject", PublisherName, certificate.Subject);
		}

		/// <summary>
		/// Bit flags; LicensingCore passes caller for the assembly that calls it and callee for the
		/// assemblies it forwards to.
		/// </summary>
		[Flags]
		internal enum ValidationType
		{
			self = 0x1,
			callee = 0x2,
			caller = 0x4
		}

		[SuppressMessage("Microsoft.IdentifierTypeNaming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Win")]
		[SuppressMessage("Microsoft.IdentifierTypeNaming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", MessageId = "Type")]
		[SuppressMessage(
			"StyleCop.CSharp.NamingRules",
			"SA1304:NonPrivateReadonlyFieldsMustBeginWithUpperCaseLetter",
			Justification = "Reviewed. Suppression is OK here.")]
		[SuppressMessage(
			"StyleCop.CSharp.MaintainabilityRules",
			"SA1401:FieldsMustBePrivate",
			Justification = "Reviewed. Suppression is OK here.")]
		private static class WinTrust
		{
			/// <summary>
			/// Returns true for success or an expired certificate, so an expired signer still
			/// passes this stage. The using blocks dispose the trust data before the file info,
			/// which keeps the path memory alive while the native call reads it.
			/// </summary>
			public static bool EmbeddedSignatureIsValid(string filePath)
			{
				using (NativeMethods.WinTrustFileInfo winTrustFileInfo = new NativeMethods.WinTrustFileInfo(filePath))
				{
					using (NativeMethods.WinTrustData data = new NativeMethods.WinTrustData(winTrustFileInfo))
					{
						// A window handle of -1 asks WinVerifyTrust not to show any user
						// interface.
						IntPtr active = new IntPtr(-1);
						Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
						NativeMethods.WinVerifyTrustResult result = NativeMethods.WinVerifyTrust(active, wintrust_action_generic_verify_v2, data);
						return result == 0 || result == NativeMethods.WinVerifyTrustResult.CertificateExpired;
					}
				}
			}

			[SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable", Justification = "Reviewed. Suppression is OK here.")]
			private static class NativeMethods
			{
				/// <summary>
				/// The result code comes back as WinVerifyTrustResult, and SetLastError keeps the
				/// error for Win32Exception afterwards.
				/// </summary>
				[DllImport("wintrust.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
				internal static extern WinVerifyTrustResult WinVerifyTrust(
					[In] IntPtr hwnd,
					[In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
					[In] NativeMethods.WinTrustData pWVTData);

				/// <summary>
				/// Fields are marshaled in declaration order, so their order and types must not
				/// change; structSize tells the native side how large a structure it received.
				/// </summary>
				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
					internal sealed class WinTrustFileInfo : IDisposable
				{
					private uint structSize = (uint)Marshal.SizeOf(typeof(NativeMethods.WinTrustFileInfo));
					private IntPtr filePath;
					/// <summary>
					/// The file handle and known subject stay zero, so only the path identifies the
					/// file.
					/// </summary>
					private IntPtr file = IntPtr.Zero;
					private IntPtr knownSubject = IntPtr.Zero;

					public WinTrustFileInfo(string filePath)
					{
						// The path is copied to unmanaged UTF-16 memory that this object owns and
						// that Dispose frees.
						this.filePath = Marshal.StringToCoTaskMemUni(filePath);
					}

					~WinTrustFileInfo()
					{
						this.Dispose();
					}

					/// <summary>
					/// Zeroing the pointer after freeing it makes a repeated Dispose do nothing,
					/// and SuppressFinalize stops the finalizer from freeing the memory again.
					/// </summary>
					public void Dispose()
					{
						GC.SuppressFinalize(this);

						if (this.filePath != IntPtr.Zero)
						{
							Marshal.FreeCoTaskMem(this.filePath);
							this.filePath = IntPtr.Zero;
						}
					}
				}

				[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
				[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
					internal sealed class WinTrustData : IDisposable
				{
					private uint structSize = (uint)Marshal.SizeOf(typeof(NativeMethods.WinTrustData));
					private IntPtr policyCallbackData = IntPtr.Zero;
					private IntPtr sipClientData = IntPtr.Zero;
					private NativeMethods.WinTrustDataUIChoice uiChoice = NativeMethods.WinTrustDataUIChoice.None;
					/// <summary>
					/// Left at its default of 0, which is None.
					/// </summary>
					private NativeMethods.WinTrustDataRevocationChecks revocationChecks;
					private NativeMethods.WinTrustDataChoice unionChoice;
					private IntPtr unionPtr;
					private uint stateAction;
					private IntPtr stateData = IntPtr.Zero;
					[MarshalAs(UnmanagedType.LPWStr)]
					private string urlReference;

					/// <summary>
					/// SaferFlag is always set; CacheOnlyUrlRetrieval is added only when the OS
					/// major version is 6 or higher, so version 6 gives 0x1100 and version 5 gives
					/// 0x0100.
					/// </summary>
					private NativeMethods.WinTrustDataProvFlags provFlags =
						NativeMethods.WinTrustDataProvFlags.SaferFlag
						| (Environment.OSVersion.Version.Major >= 6 ? NativeMethods.WinTrustDataProvFlags.CacheOnlyUrlRetrieval : 0);

					private NativeMethods.WinTrustDataUIContext uiContext;

					public WinTrustData(NativeMethods.WinTrustFileInfo winTrustFileInfo)
					{
						this.unionChoice = NativeMethods.WinTrustDataChoice.File;
						// Allocates a block the size of WinTrustFileInfo and copies that object's
						// fields into it; fDeleteOld is false because the block is new.
						this.unionPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeMethods.WinTrustFileInfo)));
						Marshal.StructureToPtr(winTrustFileInfo, this.unionPtr, false);
					}

					~WinTrustData()
					{
						this.Dispose();
					}

					public void Dispose()
					{
						GC.SuppressFinalize(this);

						if (this.unionPtr != IntPtr.Zero)
						{
							Marshal.FreeCoTaskMem(this.unionPtr);
							this.unionPtr = IntPtr.Zero;
						}
					}
				}

				/// <summary>
				/// EmbeddedSignatureIsValid compares only against 0 and CertificateExpired, so any
				/// other value makes it return false.
				/// </summary>
				internal enum WinVerifyTrustResult : uint
				{
					Success = 0,
					TrustProviderUnknown = 0x800B0001,
					TrustActionUnknown = 0x800B0002,
					TrustSubjectFormUnknown = 0x800B0003,
					TrustSubjectNotTrusted = 0x800B0004,
					TrustNoSignature = unchecked((uint)0x800B0100),
					CertificateExpired = 0x800B0101,
					CertificateValidityPeriodNesting = 0x800B0102,
					CertificateRole = 0x800B0103,
					CertificatePathLenConst = 0x800B0104,
					CertificateCritical = 0x800B0105,
					CertificatePurpose = 0x800B0106,
					CertificateIssuerChaining = 0x800B0107,
					CertificateMalformed = 0x800B0108,
					CertificateUntrustedRoot = 0x800B0109,
					CertificateChaining = 0x800B010A,
					TrustFail = 0x800B010B,
					CertificateRevoked = 0x800B010C,
					CertificateUntrustedTestRoot = 0x800B010D,
					CertificateRevocationFailure = 0x800B010E,
					CertificateNoMatch = 0x800B010F,
					CertificateWrongUsage = 0x800B0110,
					TrustExplicitDistrust = 0x800B0111,
					CertificateUntrustedCA = 0x800B0112,
					CertificateInvalidPolicy = 0x800B0113,
					CertificateInvalidName = 0x800B0114,
					CryptSecuritySettings = 0x80092026
				}

				private enum WinTrustDataChoice : uint
				{
					File = 1u
				}

				/// <summary>
				/// Of these flags, only SaferFlag and CacheOnlyUrlRetrieval are used, in
				/// WinTrustData.provFlags.
				/// </summary>
				[Flags]
				private enum WinTrustDataProvFlags : uint
				{
					/// <summary>
					/// Use IE4 trust policy
					/// </summary>
					UseIe4TrustFlag = 0x00000001U,

					/// <summary>
					/// No IE4 - "chain" **
					/// </summary>
					NoIe4ChainFlag = 0x00000002U,

					NoPolicyUsageFlag = 0x00000004U,
					RevocationCheckNone = 0x00000010U,
					RevocationCheckEndCert = 0x00000020U,
					RevocationCheckChain = 0x00000040U,
					RevocationCheckChainExcludeRoot = 0x00000080U,
					SaferFlag = 0x00000100U,
					HashOnlyFlag = 0x00000200U,
					UseDefaultOsverCheck = 0x00000400U,
					LifetimeSigningFlag = 0x00000800U,
					CacheOnlyUrlRetrieval = 0x00001000U
				}

				private enum WinTrustDataRevocationChecks : uint
				{
					None = 0,
					WholeChain = 1
				}

				private enum WinTrustDataUIChoice : uint
				{
					All = 1,
					None = 2,
					NoBad = 3,
					NoGood = 4,
				}

				private enum WinTrustDataUIContext : uint
				{
					/// <summary>
					/// Execute
					/// </summary>
					Execute = 0,

					/// <summary>
					/// Install
					/// </summary>
					Install = 1
				}
			}
		}
	}
}
