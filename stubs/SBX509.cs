// Stand-in for the cryptography library's SBX509 namespace: a certificate with its private key, on BouncyCastle.
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SBX509
{
	// A certificate that holds nothing has empty names.
	public class TName
	{
		public string Country { get; }
		public string Locality { get; }
		public string Organization { get; }
		public string CommonName { get; }

		internal TName(X509Name name)
		{
			Country = Value(name, X509Name.C);
			Locality = Value(name, X509Name.L);
			Organization = Value(name, X509Name.O);
			CommonName = Value(name, X509Name.CN);
		}

		static string Value(X509Name name, Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
		{
			return name?.GetValueList(oid).FirstOrDefault() ?? "";
		}
	}

	public class TElX509Certificate
	{
		internal const int InvalidData = 0x2101;
		internal X509Certificate Certificate;
		internal AsymmetricKeyParameter PrivateKey;

		public TName IssuerName { get { return new TName(Certificate?.IssuerDN); } }
		public TName SubjectName { get { return new TName(Certificate?.SubjectDN); } }

		public int LoadFromBuffer(byte[] buffer)
		{
			return Load(() => Certificate = new X509CertificateParser().ReadCertificate(buffer));
		}

		// The certificate, and its key when the PEM holds one (encrypted or not).
		public int LoadFromBufferPEM(byte[] buffer, string password)
		{
			return Load(() => {
				foreach (object item in ReadPem(buffer, password))
				{
					if (item is X509Certificate cert)
						Certificate = cert;
					else
						PrivateKey = KeyOf(item) ?? PrivateKey;
				}
			});
		}

		public int LoadFromBufferPFX(byte[] buffer, string password)
		{
			return Load(() => {
				Pkcs12Store store = new Pkcs12StoreBuilder().Build();
				store.Load(new MemoryStream(buffer), password.ToCharArray());
				string alias = store.Aliases.FirstOrDefault(store.IsKeyEntry) ?? store.Aliases.First();
				Certificate = store.GetCertificate(alias).Certificate;
				PrivateKey = store.GetKey(alias)?.Key;
			});
		}

		public int LoadKeyFromBuffer(byte[] buffer)
		{
			return Load(() => PrivateKey = PrivateKeyFactory.CreateKey(buffer));
		}

		public int LoadKeyFromBufferPEM(byte[] buffer, string password)
		{
			return Load(() => {
				foreach (object item in ReadPem(buffer, password))
					PrivateKey = KeyOf(item) ?? PrivateKey;
			});
		}

		// size is the length of the key's PKCS#8 encoding (0 without a key); the key is copied when buffer can hold it.
		public void SaveKeyToBuffer(ref byte[] buffer, ref int size)
		{
			byte[] encoded = PrivateKey == null ? new byte[0] : PrivateKeyInfoFactory.CreatePrivateKeyInfo(PrivateKey).GetDerEncoded();
			size = encoded.Length;
			if (buffer != null && buffer.Length >= size)
				Array.Copy(encoded, buffer, size);
		}

		// 0 when loaded; data that is not such a certificate or key (or a wrong password) gives its own code.
		static int Load(Action load)
		{
			try
			{
				load();
				return 0;
			}
			catch (Exception)
			{
				return InvalidData;
			}
		}

		static System.Collections.Generic.IEnumerable<object> ReadPem(byte[] buffer, string password)
		{
			PemReader reader = new PemReader(new StreamReader(new MemoryStream(buffer)), new Password(password));
			for (object item = reader.ReadObject(); item != null; item = reader.ReadObject())
				yield return item;
		}

		static AsymmetricKeyParameter KeyOf(object item)
		{
			if (item is AsymmetricCipherKeyPair pair)
				return pair.Private;
			AsymmetricKeyParameter key = item as AsymmetricKeyParameter;
			return key != null && key.IsPrivate ? key : null;
		}

		class Password : IPasswordFinder
		{
			readonly string password;
			public Password(string password) { this.password = password; }
			public char[] GetPassword() { return (password ?? "").ToCharArray(); }
		}
	}
}
