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
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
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
			using (new Answers(Answers.Message))
				global::ZenlaTix.ZenlaTix.Main();
		}
	}

	// Answers the modal dialogs that the code under test opens, one step a dialog, from a timer on its thread;
	// a dialog past the steps is cancelled.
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
				if (dialog != null && dialog != answered)
				{
					answered = dialog;
					dialog.VisibleChanged += Hidden;
					(this.steps.Count > 0 ? this.steps.Dequeue() : Cancel)(dialog);
				}
			};
			timer.Start();
		}

		// Mono shows a file dialog again in the same window: once hidden, it counts as a new dialog.
		void Hidden(object sender, EventArgs e)
		{
			if (!((Form)sender).Visible)
			{
				((Form)sender).VisibleChanged -= Hidden;
				answered = null;
			}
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

		public static void Cancel(Form dialog)
		{
			dialog.DialogResult = DialogResult.Cancel;
		}

		public static Action<Form> Password(string password)
		{
			return f => { ((StringQueryForm)f).TextBox = password; f.DialogResult = DialogResult.OK; };
		}

		// Picks a file in Mono's file dialog: its name and its filter, then Open.
		// The dialog starts in the file's folder, not in the one that Mono remembers, which may be gone.
		public static Action<Form> File(FileDialog dialog, string path, int filterIndex)
		{
			dialog.InitialDirectory = Path.GetDirectoryName(path);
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

		public static void Operation(ZenlaTix form, short operationType)
		{
			typeof(ZenlaTix).GetField("OperationType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, operationType);
		}

		public static string Pfx(string dir, TElX509Certificate cert, string password)
		{
			Pkcs12Store store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry("cert", new AsymmetricKeyEntry(cert.PrivateKey), new[] { new X509CertificateEntry(cert.Certificate) });
			string path = Path.Combine(dir, cert.SubjectName.CommonName + ".pfx");
			using (FileStream file = System.IO.File.Create(path))
				store.Save(file, password.ToCharArray(), new SecureRandom());
			return path;
		}

		// PEM of the object; a key is encrypted with the password.
		public static string Pem(string dir, string name, object item, string password = null)
		{
			StringWriter text = new StringWriter();
			PemWriter writer = new PemWriter(text);
			if (password == null)
				writer.WriteObject(item);
			else
				writer.WriteObject(new MiscPemGenerator(item, "DES-EDE3-CBC", password.ToCharArray(), new SecureRandom()));
			writer.Writer.Flush();
			string path = Path.Combine(dir, name);
			System.IO.File.WriteAllText(path, text.ToString());
			return path;
		}

		// Adds a certificate through its handler, the dialogs answered by the steps.
		public static void AddCertificate(ZenlaTix form, params Action<Form>[] steps)
		{
			using (new Answers(steps))
				Click(form.cmdAddCertificate);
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
