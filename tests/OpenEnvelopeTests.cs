/*
 * Runs the envelope-opening path on X7S files signed by Fixtures.Signed, both from the command
 * line through Fixtures.Run and on the form directly. Each file's content is XML built by
 * Fixtures.Envelope from two data parts. A verified file yields one part with the .pdf extension
 * and one without, and no XML copy. A failed check, a missing licence or a missing argument writes
 * nothing, and an envelope whose outputs already exist is skipped.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Cms;
using Xunit;

namespace ZenlaTix.Tests
{
	public class OpenEnvelopeTests
	{
		static readonly byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 test"), Second = { 1, 2, 3, 250 };

		/// <summary>
		/// Signs the XML (by default the Pdf and Second parts) with SHA-256 under a new certificate
		/// and writes it in dir under name; a second call with the same name overwrites it.
		/// </summary>
		static string NewEnvelope(string dir, string name = "DOC.X7S", string xml = null)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllBytes(path, Fixtures.Signed(Encoding.UTF8.GetBytes(xml ?? Fixtures.Envelope(Pdf, Second)), Fixtures.NewCertificate("Signataire"), CmsSignedGenerator.DigestSha256));
			return path;
		}

		[Fact]
		public void NoArgumentShowsTheMessageAndEnds()
		{
			string dir = Fixtures.NewFolder();
			string output = Fixtures.Run(dir);
			Assert.Contains("MESSAGE  Argument requis ! \n CheminIN\\fichier", output);
			// Nothing is created in the folder when no path is given.
			Assert.Empty(Directory.GetFileSystemEntries(dir));
		}

		[Fact]
		public void StartedWithAnX7SExtractsBothDataParts()
		{
			string dir = Fixtures.NewFolder(), path = NewEnvelope(dir);
			string output = Fixtures.Run(dir, path);
			Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(dir, "DOC.pdf")));
			// The second part is written under the bare base name.
			Assert.Equal(Second, File.ReadAllBytes(Path.Combine(dir, "DOC")));
			Assert.False(File.Exists(Path.Combine(dir, "DOC.XML")));
			Assert.Contains("Hash Algorithm: SHA256", output);
			// The verifier holds no private key for the certificate carried in the message, and
			// the report says so.
			Assert.Contains("Subject: C=FR, L=Paris, O=Tests, CN=Signataire\r\nPrivate key is not available", output);
			// The log entries appear on one LOG line, separated by "|".
			Assert.Contains("LOG Analyse fichier:" + path + "|Traitement de : DOC.X7S|terminé", output);

			// A lowercase extension, and Data elements side by side: the source stays, both parts come out.
			path = NewEnvelope(dir, "low.x7s", Fixtures.Envelope(Pdf, Second).Replace("\n", ""));
			byte[] source = File.ReadAllBytes(path);
			Fixtures.Run(dir, path);
			Assert.Equal(source, File.ReadAllBytes(path));
			Assert.Equal(Pdf, File.ReadAllBytes(Path.Combine(dir, "low.pdf")));
			Assert.Equal(Second, File.ReadAllBytes(Path.Combine(dir, "low")));
		}

		[Fact]
		public void TamperedOrUnlicensedEnvelopeFailsAndWritesNothing()
		{
			string dir = Fixtures.NewFolder(), path = NewEnvelope(dir);
			byte[] message = File.ReadAllBytes(path);
			// Locates the element name inside the encapsulated XML and changes one byte, so the
			// content no longer matches what was signed.
			int at = Encoding.ASCII.GetString(message).IndexOf("Envelope", StringComparison.Ordinal);
			message[at] = (byte)'X';
			File.WriteAllBytes(path, message);
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				SBUtils.__Global.Licensed = true;
				form.FichierSource = path;
				form.openenveloppe(dir);
				// Altered content fails with BadSignature, not NotAMessage.
				Assert.Equal("Verification a ECHOUE #" + SBMessages.Codes.BadSignature, form.label5.Text);
				SBUtils.__Global.Licensed = false;
				NewEnvelope(dir);
				// With the licence flag off, verification fails on a fresh, untampered envelope
				// written over the same path.
				form.openenveloppe(dir);
				Assert.Equal("Verification a ECHOUE #" + SBMessages.Codes.Unlicensed, form.label5.Text);
			}
			// Only the source file remains after both failures.
			Assert.Equal(new[] { path }, Directory.GetFiles(dir));
		}

		[Fact]
		public void DoneEnvelopeIsSkippedAndTheOutputGuessTurnsToEnvelopeMode()
		{
			string dir = Fixtures.NewFolder(), path = Path.Combine(dir, "DOC.X7S");
			foreach (string name in new[] { "DOC.X7S", "DOC.XML", "DOC" })
				File.WriteAllText(Path.Combine(dir, name), "");
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				form.txtInputFile.Text = Path.Combine(dir, "REL[2].P7S");
				// Typing an input path guesses the output: REL[2].P7S becomes REL, with the
				// bracket suffix and extension dropped.
				Assert.Equal(Path.Combine(dir, "REL"), form.txtOutputFile.Text);
				form.FichierSource = path;
				Fixtures.Click(form.cmdBack);
				// With its outputs present the envelope is skipped, so only the start and end
				// lines are logged, with no processing line.
				Assert.Equal(new[] { "Analyse fichier:" + path, "terminé" }, form.ListBox1.Items.Cast<string>());
				form.txtInputFile.Text = path;
				// For an .X7S input, the guessed output is the base name followed by "+ PDF".
				Assert.Equal(Path.Combine(dir, "DOC+ PDF"), form.txtOutputFile.Text);
			}
		}
	}
}
