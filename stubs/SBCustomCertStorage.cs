// Stand-in for the cryptography library's SBCustomCertStorage namespace: a list of certificates.
using System.Collections.Generic;
using SBX509;

namespace SBCustomCertStorage
{
	public class TElCustomCertStorage
	{
		internal readonly List<TElX509Certificate> List = new List<TElX509Certificate>();

		public int Count { get { return List.Count; } }

		public TElX509Certificate get_Certificates(int index)
		{
			return List[index];
		}
	}

	public class TElMemoryCertStorage : TElCustomCertStorage
	{
		public void Add(TElX509Certificate cert, bool copyPrivateKey)
		{
			List.Add(copyPrivateKey ? cert : new TElX509Certificate { Certificate = cert.Certificate });
		}

		public void Remove(int index)
		{
			List.RemoveAt(index);
		}
	}
}
