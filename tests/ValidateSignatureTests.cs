/*
 * Checks that ValidateBinary refuses the unsigned test assembly with a SecurityException whose
 * message names the file and wraps a Win32Exception, and that a second call is refused the same
 * way.
 */
using System.ComponentModel;
using System.IO;
using System.Security;
using Agilent.Cdf.Api.Security;
using Xunit;

namespace Agilent.Cdf.Tests
{
	public class ValidateSignatureTests
	{
		[Fact]
		public void UnsignedBinaryIsRefusedEveryTime()
		{
			string path = typeof(ValidateSignatureTests).Assembly.Location;
			string expected = "File " + Path.GetFileName(path) + " does not appear to be signed with a valid digital certificate";

			for (int call = 0; call < 2; call++)
			{
				SecurityException e = Assert.Throws<SecurityException>(() => ValidateSignature.ValidateBinary(path, ValidateSignature.ValidationType.callee));
				Assert.Equal(expected, e.Message);
				Assert.IsType<Win32Exception>(e.InnerException);
			}
		}
	}
}
