/*
 * Runs the form's batch steps over folder trees. serialUnsign verifies and strips every P7S file
 * and serialUnenveloppe every X7S file, writing each content beside its source under the name
 * without brackets and extension. By default a P7S is read as Base64 and its content converted
 * from UTF-16 text; with both options cleared, the DER bytes are read and the content written as
 * it is. A second run skips sources whose output already exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Cms;
using Xunit;

namespace ZenlaTix.Tests
{
	public class SeriesTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts licensed.
		/// </summary>
		public SeriesTests()
		{
			SBUtils.__Global.Licensed = true;
		}

		[Fact]
		public void SerialUnsignVerifiesEveryP7SOfTheTree()
		{
			string dir = Fixtures.NewFolder(), sub = Path.Combine(dir, "lot");
			Directory.CreateDirectory(sub);
			var signer = Fixtures.NewCertificate("Serie");
			// A bracketed name inside a subfolder checks both the recursion and the name trimming.
			File.WriteAllText(Path.Combine(sub, "A[1].P7S"), Convert.ToBase64String(Fixtures.Signed(Encoding.Unicode.GetBytes("Relevé A"), signer, CmsSignedGenerator.DigestSha1)));
			File.WriteAllText(Path.Combine(dir, "B.P7S"), Convert.ToBase64String(Fixtures.Signed(Encoding.Unicode.GetBytes("Relevé B"), signer, CmsSignedGenerator.DigestSha1)));
			// This is valid Base64 but not a signed message: it is counted, yet no output is
			// written.
			File.WriteAllText(Path.Combine(dir, "Z.P7S"), Convert.ToBase64String(Encoding.ASCII.GetBytes("pas signé")));
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				form.serialUnsign(dir);
				// The Unicode option converts the text and ends it with a line break.
				Assert.Equal("Relevé A" + Environment.NewLine, File.ReadAllText(Path.Combine(sub, "A")));
				Assert.Equal("Relevé B" + Environment.NewLine, File.ReadAllText(Path.Combine(dir, "B")));
				Assert.Equal(new[] { "A", "A[1].P7S" }, Directory.GetFiles(sub).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
				Assert.Equal(new[] { "B", "B.P7S", "Z.P7S" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
				// Both counters include the unsigned Z.P7S.
				Assert.Equal("3", form.total.Text);
				Assert.Equal("3", form.compte.Text);
				Assert.Contains("Analyse répertoire : lot", form.ListBox1.Items.Cast<string>());

				form.ListBox1.Items.Clear();
				form.serialUnsign(dir);
				// B already exists, so the second pass does not process B.P7S.
				Assert.DoesNotContain("Traitement de : B.P7S", form.ListBox1.Items.Cast<string>());
			}
		}

		[Fact]
		public void UncheckedOptionsTakeTheP7SAsItIs()
		{
			string dir = Fixtures.NewFolder();
			// Binary content shows that, with both options off, the bytes pass through unchanged.
			byte[] content = { 0xFF, 0x00, 0x41 };
			File.WriteAllBytes(Path.Combine(dir, "C.P7S"), Fixtures.Signed(content, Fixtures.NewCertificate("Brut"), CmsSignedGenerator.DigestSha512));
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				form.base64check.Checked = false;
				form.UNICODEcheck.Checked = false;
				form.serialUnsign(dir);
				Assert.Equal(content, File.ReadAllBytes(Path.Combine(dir, "C")));
				// The report names the digest the signer used.
				Assert.Contains("Hash Algorithm: SHA512", form.txtResult.Text);
			}
		}

		[Fact]
		public void SerialUnenveloppeVerifiesEveryX7SOnce()
		{
			string dir = Fixtures.NewFolder();
			string xml = Fixtures.Envelope(new byte[] { 1 }, new byte[] { 2 });
			File.WriteAllBytes(Path.Combine(dir, "E.X7S"), Fixtures.Signed(Encoding.UTF8.GetBytes(xml), Fixtures.NewCertificate("Enveloppe"), CmsSignedGenerator.DigestMD5));
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				form.base64check.Checked = false;
				form.UNICODEcheck.Checked = false;
				form.serialUnenveloppe(dir);
				// The output holds the signed XML itself.
				Assert.Equal(xml, File.ReadAllText(Path.Combine(dir, "E")));
				Assert.Contains("Hash Algorithm: MD5", form.txtResult.Text);
				// compte counts processed files, so the single X7S gives 1.
				Assert.Equal("1", form.compte.Text);

				form.ListBox1.Items.Clear();
				form.serialUnenveloppe(dir);
				Assert.DoesNotContain("Traitement de : E.X7S", form.ListBox1.Items.Cast<string>());
			}
		}
	}
}
