// Stand-in for the cryptography library's SBMessages namespace: PKCS#7/CMS enveloped, signed and
// authenticated (MAC) messages, built and checked with BouncyCastle. Algorithm numbers are the callers' own.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using SBCustomCertStorage;
using SBX509;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace SBMessages
{
	public enum TSBMessageSignatureType { stPublicKey, stMAC }

	// What Encrypt, Sign and Verify return; 0 is success.
	internal static class Codes
	{
		public const int BufferTooSmall = 0x2001;
		public const int NoCertificate = 0x2002;
		public const int NotAMessage = 0x2003;
		public const int BadSignature = 0x2004;
		public const int NoKey = 0x2005;
		public const int Unlicensed = 0x2006;
	}

	internal static class Algorithms
	{
		public static readonly Dictionary<int, string> Digests = new Dictionary<int, string> {
			{ 28929, CmsSignedGenerator.DigestSha1 }, { 28930, CmsSignedGenerator.DigestMD5 }, { 28932, CmsSignedGenerator.DigestSha256 },
			{ 28933, CmsSignedGenerator.DigestSha384 }, { 28934, CmsSignedGenerator.DigestSha512 } };
		public static readonly Dictionary<int, string> Ciphers = new Dictionary<int, string> {
			{ 28673, Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.rc4.Id }, { 28675, CmsEnvelopedGenerator.DesEde3Cbc }, { 28676, CmsEnvelopedGenerator.RC2Cbc },
			{ 28677, CmsEnvelopedGenerator.Aes128Cbc }, { 28679, CmsEnvelopedGenerator.Aes256Cbc } };
		public static readonly Dictionary<int, string> Macs = new Dictionary<int, string> { { 29441, "1.3.6.1.5.5.8.1.2" } };

		public static int Number(Dictionary<int, string> table, string oid)
		{
			return table.FirstOrDefault(pair => pair.Value == oid).Key;
		}

		// The size-then-fill convention: a null or short output only learns the size needed.
		public static int Deliver(byte[] data, ref byte[] output, ref int size)
		{
			size = data.Length;
			if (output == null || output.Length < size)
				return Codes.BufferTooSmall;
			Array.Copy(data, output, size);
			return 0;
		}

		public static byte[] Rsa(bool encrypt, AsymmetricKeyParameter key, byte[] data)
		{
			IBufferedCipher rsa = CipherUtilities.GetCipher("RSA//PKCS1Padding");
			rsa.Init(encrypt, key);
			return rsa.DoFinal(data);
		}
	}

	public class TElMessageEncryptor
	{
		public TElCustomCertStorage CertStorage { get; set; }
		public int Algorithm { get; set; } = 28675;
		public int BitsInKey { get; set; }

		public int Encrypt(byte[] inBuffer, ref byte[] outBuffer, ref int outSize)
		{
			outSize = 0;
			if (!SBUtils.__Global.Licensed)
				return Codes.Unlicensed;
			if (CertStorage == null || !CertStorage.Loaded.Any())
				return Codes.NoCertificate;
			CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
			foreach (TElX509Certificate cert in CertStorage.Loaded)
				generator.AddKeyTransRecipient(cert.Certificate);
			CmsProcessableByteArray content = new CmsProcessableByteArray(inBuffer);
			DerObjectIdentifier oid = new DerObjectIdentifier(Algorithms.Ciphers[Algorithm]);
			CmsEnvelopedData envelope = BitsInKey > 0 && (Algorithm == 28673 || Algorithm == 28676)
				? generator.Generate(content, oid, BitsInKey) : generator.Generate(content, oid);
			return Algorithms.Deliver(envelope.GetEncoded(), ref outBuffer, ref outSize);
		}
	}

	public class TElMessageSigner
	{
		public TElCustomCertStorage CertStorage { get; set; }
		public TElCustomCertStorage RecipientCerts { get; set; }
		public int HashAlgorithm { get; set; } = 28929;
		public int MacAlgorithm { get; set; } = 29441;
		public TSBMessageSignatureType SignatureType { get; set; }

		public int Sign(byte[] inBuffer, ref byte[] outBuffer, ref int outSize, bool detached)
		{
			outSize = 0;
			if (!SBUtils.__Global.Licensed)
				return Codes.Unlicensed;
			byte[] message = SignatureType == TSBMessageSignatureType.stMAC ? Authenticate(inBuffer) : SignWithKeys(inBuffer, detached);
			return message == null ? Codes.NoCertificate : Algorithms.Deliver(message, ref outBuffer, ref outSize);
		}

		// SignedData by each certificate that holds a key, their certificates included.
		byte[] SignWithKeys(byte[] content, bool detached)
		{
			List<TElX509Certificate> signers = CertStorage == null ? new List<TElX509Certificate>() : CertStorage.Loaded.Where(c => c.PrivateKey != null).ToList();
			if (signers.Count == 0)
				return null;
			CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
			foreach (TElX509Certificate signer in signers)
				generator.AddSigner(signer.PrivateKey, signer.Certificate, Algorithms.Digests[HashAlgorithm]);
			generator.AddCertificates(CollectionUtilities.CreateStore(signers.Select(c => c.Certificate).ToList()));
			return generator.Generate(new CmsProcessableByteArray(content), !detached).GetEncoded();
		}

		// AuthenticatedData: a fresh MAC key sent to each recipient, the MAC taken over the attributes that hold the content's digest.
		byte[] Authenticate(byte[] content)
		{
			if (RecipientCerts == null || !RecipientCerts.Loaded.Any())
				return null;
			byte[] key = SecureRandom.GetNextBytes(new SecureRandom(), 20);
			Asn1EncodableVector recipients = new Asn1EncodableVector();
			foreach (TElX509Certificate cert in RecipientCerts.Loaded)
			{
				IssuerAndSerialNumber id = new IssuerAndSerialNumber(cert.Certificate.IssuerDN, cert.Certificate.SerialNumber);
				byte[] wrapped = Algorithms.Rsa(true, cert.Certificate.GetPublicKey(), key);
				recipients.Add(new RecipientInfo(new KeyTransRecipientInfo(new RecipientIdentifier(id),
					new AlgorithmIdentifier(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance), new DerOctetString(wrapped))));
			}
			string digestOid = Algorithms.Digests[HashAlgorithm], macOid = Algorithms.Macs[MacAlgorithm];
			Asn1Set attributes = new DerSet(
				new CmsAttribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
				new CmsAttribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(DigestUtilities.CalculateDigest(digestOid, content)))));
			byte[] mac = MacUtilities.CalculateMac(macOid, new KeyParameter(key), attributes.GetDerEncoded());
			AuthenticatedData data = new AuthenticatedData(null, new DerSet(recipients), new AlgorithmIdentifier(new DerObjectIdentifier(macOid)),
				new AlgorithmIdentifier(new DerObjectIdentifier(digestOid)), new ContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(content)),
				attributes, new DerOctetString(mac), null);
			return new ContentInfo(CmsObjectIdentifiers.AuthenticatedData, data).GetDerEncoded();
		}
	}

	public class TElMessageVerifier
	{
		public TElCustomCertStorage CertStorage { get; set; }
		public TElCustomCertStorage Certificates { get; } = new TElCustomCertStorage();
		public TSBMessageSignatureType SignatureType { get; private set; }
		public int HashAlgorithm { get; private set; }
		public int MacAlgorithm { get; private set; }

		public int Verify(byte[] inBuffer, ref byte[] outBuffer, ref int outSize)
		{
			outSize = 0;
			if (!SBUtils.__Global.Licensed)
				return Codes.Unlicensed;
			Certificates.List.Clear();
			byte[] content;
			int result;
			try
			{
				ContentInfo info = ContentInfo.GetInstance(Asn1Object.FromByteArray(inBuffer));
				if (info.ContentType.Equals(CmsObjectIdentifiers.SignedData))
					result = VerifySignatures(new CmsSignedData(info), out content);
				else if (info.ContentType.Equals(CmsObjectIdentifiers.AuthenticatedData))
					result = VerifyMac(AuthenticatedData.GetInstance(info.Content), out content);
				else
					return Codes.NotAMessage;
			}
			catch (Exception)
			{
				return Codes.NotAMessage;
			}
			return result != 0 ? result : Algorithms.Deliver(content, ref outBuffer, ref outSize);
		}

		IEnumerable<TElX509Certificate> Known()
		{
			return CertStorage == null ? Certificates.List : Certificates.List.Concat(CertStorage.Loaded);
		}

		int VerifySignatures(CmsSignedData signed, out byte[] content)
		{
			System.IO.MemoryStream signedContent = new System.IO.MemoryStream();
			signed.SignedContent.Write(signedContent);
			content = signedContent.ToArray();
			SignatureType = TSBMessageSignatureType.stPublicKey;
			foreach (X509Certificate carried in signed.GetCertificates().EnumerateMatches(null))
				Certificates.List.Add(new TElX509Certificate { Certificate = carried });
			foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners())
			{
				HashAlgorithm = Algorithms.Number(Algorithms.Digests, signer.DigestAlgorithmID.Algorithm.Id);
				TElX509Certificate cert = Known().FirstOrDefault(c => signer.SignerID.Match(c.Certificate));
				if (cert == null)
					return Codes.NoCertificate;
				if (!Intact(signer, cert))
					return Codes.BadSignature;
			}
			return 0;
		}

		// A content that no longer matches its digest throws rather than answering false.
		static bool Intact(SignerInformation signer, TElX509Certificate cert)
		{
			try
			{
				return signer.Verify(cert.Certificate);
			}
			catch (CmsException)
			{
				return false;
			}
		}

		// The MAC key is opened with the key of a certificate of CertStorage that the message names as a recipient.
		int VerifyMac(AuthenticatedData data, out byte[] content)
		{
			content = Asn1OctetString.GetInstance(data.EncapsulatedContentInfo.Content).GetOctets();
			SignatureType = TSBMessageSignatureType.stMAC;
			MacAlgorithm = Algorithms.Number(Algorithms.Macs, data.MacAlgorithm.Algorithm.Id);
			HashAlgorithm = Algorithms.Number(Algorithms.Digests, data.DigestAlgorithm.Algorithm.Id);
			byte[] key = null;
			foreach (Asn1Encodable recipient in data.RecipientInfos)
			{
				KeyTransRecipientInfo info = (KeyTransRecipientInfo)RecipientInfo.GetInstance(recipient).Info;
				IssuerAndSerialNumber id = IssuerAndSerialNumber.GetInstance(info.RecipientIdentifier.ID);
				TElX509Certificate holder = Known().FirstOrDefault(c => c.PrivateKey != null
					&& c.Certificate.IssuerDN.Equivalent(id.Issuer) && c.Certificate.SerialNumber.Equals(id.SerialNumber.Value));
				if (holder != null)
				{
					key = Algorithms.Rsa(false, holder.PrivateKey, info.EncryptedKey.GetOctets());
					break;
				}
			}
			if (key == null)
				return Codes.NoKey;
			Asn1OctetString digest = (Asn1OctetString)new Org.BouncyCastle.Asn1.Cms.AttributeTable(data.AuthAttrs)[CmsAttributes.MessageDigest].AttrValues[0];
			byte[] mac = MacUtilities.CalculateMac(data.MacAlgorithm.Algorithm.Id, new KeyParameter(key), data.AuthAttrs.GetDerEncoded());
			bool intact = Arrays.AreEqual(digest.GetOctets(), DigestUtilities.CalculateDigest(data.DigestAlgorithm.Algorithm, content))
				&& Arrays.AreEqual(mac, data.Mac.GetOctets());
			return intact ? 0 : Codes.BadSignature;
		}
	}
}
