/*
 * Checks the form's signing and encryption operations end to end. Each hash and cipher option must
 * reach the written CMS message, and signed or MAC files must verify again through serialUnsign.
 * Each test gets a fresh instance with a new folder, the licensed state, an input file of UTF-16
 * text and an output doc.P7S inside an out subfolder. Open decrypts envelopes with the recipient's
 * private key, apart from the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Cms;
using Xunit;

namespace ZenlaTix.Tests
{
	public class SignEncryptTests
	{
		const short OPERATION_ENCRYPTION = 0, OPERATION_SIGNING = 1;
		const string Rc4 = "1.2.840.113549.3.4";
		/// <summary>
		/// The output lives in its own subfolder, so serialUnsign scans that file alone.
		/// </summary>
		readonly string dir = Fixtures.NewFolder(), input, output;
		readonly SBX509.TElX509Certificate recipient = Fixtures.NewCertificate("Destinataire");
		readonly byte[] content = Encoding.Unicode.GetBytes("Données à protéger");

		public SignEncryptTests()
		{
			SBUtils.__Global.Licensed = true;
			input = Path.Combine(dir, "doc.txt");
			output = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "out")).FullName, "doc.P7S");
			File.WriteAllBytes(input, content);
		}

		/// <summary>
		/// Sets the operation, optionally loads the recipient's PFX with its password "secret",
		/// then fills both file fields; passing false leaves the list empty for the error cases.
		/// </summary>
		ZenlaTix NewForm(short operation, bool withCertificate = true)
		{
			ZenlaTix form = My.MyProject.Forms.ZenlaTix;
			Fixtures.Operation(form, operation);
			if (withCertificate)
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, Fixtures.Pfx(dir, recipient, "secret"), 3), Answers.Password("secret"));
			form.txtInputFile.Text = input;
			form.txtOutputFile.Text = output;
			return form;
		}

		[Fact]
		public void SignedAndMacFilesVerifyThroughTheSeriesStep()
		{
			using (ZenlaTix form = NewForm(OPERATION_SIGNING))
			{
				// optHashFunction3 selects SHA-256, as the report below confirms.
				form.optHashFunction3.Checked = true;
				Fixtures.Click(form.cmdDoIt);
				Assert.Equal("The operation was completed successfully", form.label5.Text);
				form.UNICODEcheck.Checked = false;
				form.base64check.Checked = false;
				form.UNICODEcheck.Checked = false;
				// With both options off, the raw DER output gives back the exact input bytes.
				form.serialUnsign(Path.GetDirectoryName(output));
				Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "out", "doc")));
				Assert.Contains("Signature type: PUBLIC KEY\r\nHash Algorithm: SHA256", form.txtResult.Text);
				Assert.Contains("CN=Destinataire", form.txtResult.Text);

				form.optMAC.Checked = true;
				// This run is MAC over SHA-1, and the file fields are set again before it.
				form.optHashFunction2.Checked = true;
				form.txtInputFile.Text = input;
				form.txtOutputFile.Text = output;
				Fixtures.Click(form.cmdDoIt);
				// The earlier output is deleted, since serialUnsign would otherwise skip doc.P7S.
				File.Delete(Path.Combine(dir, "out", "doc"));
				form.UNICODEcheck.Checked = true;
				form.serialUnsign(Path.GetDirectoryName(output));
				// With the Unicode option on, the UTF-16 input comes back as text plus a line
				// break.
				Assert.Equal("Données à protéger" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "out", "doc")));
				Assert.Contains("Signature type: MAC\r\nHash Algorithm: SHA1\r\nMAC Algorithm: HMAC-SHA1", form.txtResult.Text);
			}
		}

		[Fact]
		public void EachHashChoiceReachesTheSignature()
		{
			using (ZenlaTix form = NewForm(OPERATION_SIGNING))
			{
				// optHashFunction1 to 5 map in order to MD5, SHA-1, SHA-256, SHA-384 and SHA-512;
				// each run overwrites the output, so the single signer read is always the latest.
				var choices = new[] { (form.optHashFunction1, CmsSignedGenerator.DigestMD5), (form.optHashFunction2, CmsSignedGenerator.DigestSha1),
					(form.optHashFunction3, CmsSignedGenerator.DigestSha256), (form.optHashFunction4, CmsSignedGenerator.DigestSha384), (form.optHashFunction5, CmsSignedGenerator.DigestSha512) };
				foreach (var (option, oid) in choices)
				{
					option.Checked = true;
					Fixtures.Click(form.cmdDoIt);
					SignerInformation signer = new CmsSignedData(File.ReadAllBytes(output)).GetSignerInfos().GetSigners().Single();
					Assert.Equal(oid, signer.DigestAlgorithmID.Algorithm.Id);
				}
			}
		}

		// The envelope opened with the recipient's key: content algorithm, key size and content.
		(string, int, byte[]) Open(byte[] message)
		{
			EnvelopedData data = EnvelopedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(message)).Content);
			// Single() relies on one loaded certificate, hence one recipient.
			KeyTransRecipientInfo info = (KeyTransRecipientInfo)RecipientInfo.GetInstance(data.RecipientInfos.Cast<Asn1Encodable>().Single()).Info;
			IBufferedCipher rsa = CipherUtilities.GetCipher("RSA//PKCS1Padding");
			rsa.Init(false, recipient.PrivateKey);
			// Unwraps the content key with RSA and PKCS#1 padding, the same transform used on the
			// key here.
			byte[] key = rsa.DoFinal(info.EncryptedKey.GetOctets());
			AlgorithmIdentifier algorithm = data.EncryptedContentInfo.ContentEncryptionAlgorithm;
			IBufferedCipher cipher = CipherUtilities.GetCipher(algorithm.Algorithm);
			ICipherParameters keyParameter = ParameterUtilities.CreateKeyParameter(algorithm.Algorithm, key);
			// RC4 takes the bare key, while the block ciphers also need the IV carried in the
			// algorithm parameters.
			cipher.Init(false, algorithm.Algorithm.Id == Rc4 ? keyParameter : ParameterUtilities.GetCipherParameters(algorithm.Algorithm, keyParameter, algorithm.Parameters.ToAsn1Object()));
			// Key size comes from the unwrapped key: 16 bytes give 128 bits, and the 24-byte
			// triple-DES key gives 192.
			return (algorithm.Algorithm.Id, key.Length * 8, cipher.DoFinal(data.EncryptedContentInfo.EncryptedContent.GetOctets()));
		}

		[Fact]
		public void EachCipherChoiceEncryptsForTheRecipient()
		{
			using (ZenlaTix form = NewForm(OPERATION_ENCRYPTION))
			{
				// optAlgorithm6 and optAlgorithm7 both give RC4 and differ only in key size, 128
				// or 40 bits (a 5-byte key).
				var choices = new[] { (form.optAlgorithm5, CmsEnvelopedGenerator.DesEde3Cbc, 192), (form.optAlgorithm6, Rc4, 128),
					(form.optAlgorithm7, Rc4, 40), (form.optAlgorithm8, CmsEnvelopedGenerator.RC2Cbc, 128),
					(form.optAlgorithm9, CmsEnvelopedGenerator.Aes128Cbc, 128), (form.optAlgorithm10, CmsEnvelopedGenerator.Aes256Cbc, 256) };
				foreach (var (option, oid, bits) in choices)
				{
					option.Checked = true;
					Fixtures.Click(form.cmdDoIt);
					Assert.Equal("The operation was completed successfully", form.label5.Text);
					(string algorithm, int keyBits, byte[] opened) = Open(File.ReadAllBytes(output));
					Assert.Equal((oid, bits), (algorithm, keyBits));
					// Decryption restores the exact input bytes.
					Assert.Equal(content, opened);
				}
			}
		}

		[Fact]
		public void MissingCertificateOrKeyGivesItsErrorCode()
		{
			using (ZenlaTix form = NewForm(OPERATION_SIGNING, false))
			{
				Fixtures.Click(form.cmdDoIt);
				// Signing with no certificate reports NoCertificate in the status label.
				Assert.Equal("Error #" + SBMessages.Codes.NoCertificate + " occured while signing", form.label5.Text);
				form.optMAC.Checked = true;
				Fixtures.Click(form.cmdDoIt);
				Assert.Equal("Error #" + SBMessages.Codes.NoCertificate + " occured while signing", form.label5.Text);
				Fixtures.Operation(form, OPERATION_ENCRYPTION);
				Fixtures.Click(form.cmdDoIt);
				// Encryption reports the same code, and none of the three runs writes the output
				// file.
				Assert.Equal("Error #" + SBMessages.Codes.NoCertificate + " occured while encrypting", form.label5.Text);
				Assert.False(File.Exists(output));
			}
			using (ZenlaTix signer = NewForm(OPERATION_SIGNING))
			{
				signer.optMAC.Checked = true;
				// A form that holds the recipient writes a MAC message to the output.
				Fixtures.Click(signer.cmdDoIt);
			}
			using (ZenlaTix form = NewForm(OPERATION_SIGNING, false))
			{
				form.base64check.Checked = false;
				form.UNICODEcheck.Checked = false;
				form.serialUnsign(Path.GetDirectoryName(output));
				// A new form holds no certificate with a key named as recipient, so the MAC key
				// cannot be opened and the result is NoKey.
				Assert.Equal("Verification a ECHOUE #" + SBMessages.Codes.NoKey, form.label5.Text);
			}
		}
	}
}
