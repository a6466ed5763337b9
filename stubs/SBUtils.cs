// Stand-in for the cryptography library's SBUtils namespace: the licence check that every operation passes first.
using System.Text;

namespace SBUtils
{
	public static class __Global
	{
		// No key is valid for the stand-in: only a test's own call switches this.
		internal static bool Licensed;

		public static byte[] BytesOfString(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		// The stand-in knows no valid key: whatever it is given, it stays unlicensed.
		public static void SetLicenseKey(byte[] key)
		{
		}
	}
}
