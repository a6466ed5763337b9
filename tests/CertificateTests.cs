/*
 * Drives the main window through its certificate list, using scripted dialog and password replies.
 * A certificate is loaded either from a PFX or as a PEM certificate followed by its PEM key. The
 * tests then check what the signing and encryption runs put in the output file. A failed load
 * still takes a blank row in the list but adds no recipient or signer, and envelope mode refuses a
 * certificate that comes without a private key.
 */
using System.IO;
using System.Linq;
using Org.BouncyCastle.Cms;
using Xunit;

namespace ZenlaTix.Tests
{
	public class CertificateTests
	{
		/// <summary>
		/// Values handed to Fixtures.Operation to pick the form's operation; only the refusal test
		/// uses the envelope value.
		/// </summary>
		const short OPERATION_ENCRYPTION = 0, OPERATION_SIGNING = 1, OPERATION_ENVELOPPE = 2;
		readonly string dir = Fixtures.NewFolder();

		[Fact]
		public void CertificatesComeWithTheirKeysAndGo()
		{
			var pfx = Fixtures.NewCertificate("Porteur PFX");
			var pem = Fixtures.NewCertificate("Porteur PEM");
			string input = Path.Combine(dir, "doc.txt"), output = Path.Combine(dir, "doc.p7m");
			File.WriteAllText(input, "contenu");
			SBUtils.__Global.Licensed = true;
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				Fixtures.Operation(form, OPERATION_SIGNING);
				// The PFX is written with password "pfx" and the reply gives the same, so the key
				// loads together with its certificate.
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, Fixtures.Pfx(dir, pfx, "pfx"), 3), Answers.Password("pfx"));
				// A PEM certificate takes two loads: its certificate file, answered with an empty
				// password, then the key file protected by "cle".
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, Fixtures.Pem(dir, "cert.pem", pem.Certificate), 1), Answers.Password(""),
					Answers.File(form.OpenDlg, Fixtures.Pem(dir, "key.pem", pem.PrivateKey, "cle"), 1), Answers.Password("cle"));
				// Rows show each certificate's common name, in load order.
				Assert.Equal(new[] { "Porteur PFX", "Porteur PEM" }, form.lstCertificates.Items.Cast<string>());

				form.txtInputFile.Text = input;
				form.txtOutputFile.Text = output;
				Fixtures.Click(form.cmdDoIt);
				// Both loaded certificates carry keys, so each adds its own SignerInfo.
				Assert.Equal(2, new CmsSignedData(File.ReadAllBytes(output)).GetSignerInfos().Count);

				form.lstCertificates.SelectedIndex = 0;
				// Removing row 0 drops the PFX certificate and leaves the PEM one.
				Fixtures.Click(form.cmdRemoveSertificate);
				Assert.Equal(new[] { "Porteur PEM" }, form.lstCertificates.Items.Cast<string>());
			}
		}

		[Fact]
		public void ACertificateThatFailedToLoadIsListedEmptyAndPassedOver()
		{
			var holder = Fixtures.NewCertificate("Destinataire");
			string pfx = Fixtures.Pfx(dir, holder, "pfx"), input = Path.Combine(dir, "doc.txt"), output = Path.Combine(dir, "doc.p7m");
			File.WriteAllText(input, "contenu");
			SBUtils.__Global.Licensed = true;
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				Fixtures.Operation(form, OPERATION_ENCRYPTION);
				// The wrong password "faux" still adds a row, left blank, before the correct load
				// adds "Destinataire".
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, pfx, 3), Answers.Password("faux"));
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, pfx, 3), Answers.Password("pfx"));
				Assert.Equal(new[] { "", "Destinataire" }, form.lstCertificates.Items.Cast<string>());

				form.txtInputFile.Text = input;
				form.txtOutputFile.Text = output;
				Fixtures.Click(form.cmdDoIt);
				// Single() proves the blank entry added no recipient, and the content opens with
				// the holder's key.
				RecipientInformation recipient = new CmsEnvelopedData(File.ReadAllBytes(output)).GetRecipientInfos().GetRecipients().Single();
				Assert.Equal("contenu", System.Text.Encoding.UTF8.GetString(recipient.GetContent(holder.PrivateKey)));

				Fixtures.Operation(form, OPERATION_SIGNING);
				Fixtures.Click(form.cmdDoIt);
				// The same list reused for signing gives exactly one signer, the certificate that
				// loaded.
				Assert.Equal(1, new CmsSignedData(File.ReadAllBytes(output)).GetSignerInfos().Count);
				form.optMAC.Checked = true;
				Fixtures.Click(form.cmdDoIt);
				// MAC mode also completes with this list; the failed entry is passed over.
				Assert.Equal("The operation was completed successfully", form.label5.Text);
			}
		}

		[Fact]
		public void EnvelopeModeRefusesACertificateWithoutKey()
		{
			string der = Path.Combine(dir, "cert.cer");
			File.WriteAllBytes(der, Fixtures.NewCertificate("Sans cle").Certificate.GetEncoded());
			using (ZenlaTix form = My.MyProject.Forms.ZenlaTix)
			{
				Fixtures.Operation(form, OPERATION_ENVELOPPE);
				// The DER file holds only a certificate; the following prompt is cancelled and the
				// message shown is captured.
				Fixtures.AddCertificate(form, Answers.File(form.OpenDlg, der, 2), Answers.Cancel, Answers.Message);
				Assert.Equal(new[] { "Private key was not loaded, certificate ignored." }, Answers.Messages);
				Assert.Empty(form.lstCertificates.Items);
			}
		}
	}
}
