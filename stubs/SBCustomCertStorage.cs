// Stand-in for the cryptography library's SBCustomCertStorage namespace: a list of certificates.
using System.Collections.Generic;
using System.Linq;
using SBX509;

namespace SBCustomCertStorage
{
	public class TElCustomCertStorage
	{
		internal readonly List<TElX509Certificate> List = new List<TElX509Certificate>();

		public int Count { get { return List.Count; } }

		// The certificates that hold one: a failed load, or a key loaded alone, leaves an empty one, which every operation passes over.
		internal IEnumerable<TElX509Certificate> Loaded { get { return List.Where(c => c.Certificate != null); } }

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
