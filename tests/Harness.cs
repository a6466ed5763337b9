using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using SBX509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlaTix.Tests
{
	// Started by the tests as the program: the licence switched by the test's own call, then ZenlaTix's Main;
	// message boxes are answered and their text, with the form's results, printed.
	public static class Launcher
	{
		[STAThread]
		public static void Main()
		{
			SBUtils.__Global.Licensed = true;
			global::ZenlaTix.ZenlaTix form = My.MyProject.Forms.ZenlaTix;
			form.FormClosed += (s, e) => Console.WriteLine("RESULT " + form.label5.Text + "\n" + form.txtResult.Text + "\nLOG " + string.Join("|", form.ListBox1.Items.Cast<object>()));
			using (new Answers(Answers.Message, Answers.Message))
				global::ZenlaTix.ZenlaTix.Main();
		}
	}

	// Answers the modal dialogs that the code under test opens, one step a dialog, from a timer on its thread.
	public sealed class Answers : IDisposable
	{
		public static readonly List<string> Messages = new List<string>();
		readonly Queue<Action<Form>> steps;
		readonly Timer timer = new Timer { Interval = 50 };
		Form answered;

		public Answers(params Action<Form>[] steps)
		{
			this.steps = new Queue<Action<Form>>(steps);
			Messages.Clear();
			timer.Tick += (s, e) => {
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (dialog != null && dialog != answered && this.steps.Count > 0)
				{
					answered = dialog;
					this.steps.Dequeue()(dialog);
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			timer.Dispose();
		}

		public static void Message(Form box)
		{
			string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			Messages.Add(text);
			Console.WriteLine("MESSAGE " + text);
			box.DialogResult = DialogResult.OK;
		}

		public static Action<Form> Password(string password)
		{
			return f => { ((StringQueryForm)f).TextBox = password; f.DialogResult = DialogResult.OK; };
		}

		// Picks a file in Mono's file dialog: its name and its filter, then Open.
		public static Action<Form> File(FileDialog dialog, string path, int filterIndex)
		{
			return f => {
				Control Field(string name) => (Control)typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
				((ComboBox)Field("fileTypeComboBox")).SelectedIndex = filterIndex - 1;
				Field("fileNameComboBox").Text = path;
				((Button)Field("openSaveButton")).PerformClick();
			};
		}
	}

	public static class Fixtures
	{
		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "zenlatix-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static TElX509Certificate NewCertificate(string commonName)
		{
			RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
			keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
			AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
			X509Name name = new X509Name("C=FR, L=Paris, O=Tests, CN=" + commonName);
			X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
			generator.SetIssuerDN(name);
			generator.SetSubjectDN(name);
			generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
			generator.SetPublicKey(pair.Public);
			return new TElX509Certificate { Certificate = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private)), PrivateKey = pair.Private };
		}

		// A signed message made with BouncyCastle itself, the signer's certificate inside.
		public static byte[] Signed(byte[] content, TElX509Certificate signer, string digestOid)
		{
			CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
			generator.AddSigner(signer.PrivateKey, signer.Certificate, digestOid);
			generator.AddCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { signer.Certificate }));
			return generator.Generate(new CmsProcessableByteArray(content), true).GetEncoded();
		}

		public static string Envelope(byte[] pdf, byte[] second)
		{
			return "<?xml version=\"1.0\"?><Envelope><Data>" + Convert.ToBase64String(pdf) + "</Data>\n<Data>" + Convert.ToBase64String(second) + "</Data>\n</Envelope>";
		}

		// A click on a button, through the handler that the form wired to it (the form is not shown: its Load reads the command line).
		public static void Click(Button button)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
		}

		// Runs the test program (Launcher) as a process of its own in dir; what it printed.
		public static string Run(string dir, params string[] args)
		{
			string exe = new Uri(typeof(Launcher).Assembly.CodeBase).LocalPath;
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
			{
				WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8
			};
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000), "the program did not end");
				return output;
			}
		}
	}
}
