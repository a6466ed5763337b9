/*
 * Opens signed or enveloped data files and writes out what they contain, as a WinForms wizard with
 * certificate storage and several batch modes. At startup the Load handler takes the first
 * command-line argument as the source file, runs openenveloppe on it, and closes the form, so one
 * launch handles one file. openenveloppe and the serial methods set txtInputFile.Text. Its
 * TextChanged handler derives the output and working file names from it, and then DoDecryption or
 * DoVerification reads the source through ReadSource, calls the verifier and writes the result
 * through WriteDestination. OperationType is the shared mode flag: it picks the naming rule, the
 * certificate rules and the cmdDoIt branch, so it must be set before a file name is assigned.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Xml;
using SBMessages;

namespace ZenlaTix
{
	/// <summary>
	/// The only form in this file; all wizard panels, dialogs and processing state live on this one
	/// instance.
	/// </summary>
	public class ZenlaTix : Form
	{
		
		
		/// <summary>
		/// STAThread keeps the UI thread single-threaded apartment, which the WinForms common file
		/// dialogs need.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			// Runs the default form instance from the My.MyProject.Forms accessor; the process
			// ends when that form closes.
			Application.Run(My.MyProject.Forms.ZenlaTix);
		}
		
		internal virtual CheckBox base64check {
			get { return _base64check; }
			set { _base64check = value; }
		}
		internal virtual CheckBox UNICODEcheck {
			get { return _UNICODEcheck; }
			set { _UNICODEcheck = value; }
		}
		internal virtual Label chemin {
			get { return _chemin; }
			set { _chemin = value; }
		}
		internal virtual Label filetemp {
			get { return _filetemp; }
			set { _filetemp = value; }
		}
		/// <summary>
		/// Like the other event-bearing setters, this unhooks the handler from the old button and
		/// hooks it to the new one, so the designer assignment in InitializeComponent is what wires
		/// the Click event.
		/// </summary>
		internal virtual Button cmdRemoveSertificate {
			get { return _cmdRemoveSertificate; }
			set {
				EventHandler handler = this.cmdRemoveSertificate_Click;
				if (_cmdRemoveSertificate != null) {
					_cmdRemoveSertificate.Click -= handler;
				}
				_cmdRemoveSertificate = value;
				if (_cmdRemoveSertificate != null) {
					_cmdRemoveSertificate.Click += handler;
				}
			}
		}
		internal virtual Label label2 {
			get { return _label2; }
			set { _label2 = value; }
		}
		internal virtual ListBox lstCertificates {
			get { return _lstCertificates; }
			set { _lstCertificates = value; }
		}
		internal virtual Button cmdAddCertificate {
			get { return _cmdAddCertificate; }
			set {
				EventHandler handler = this.cmdAddCertificate_Click;
				if (_cmdAddCertificate != null) {
					_cmdAddCertificate.Click -= handler;
				}
				_cmdAddCertificate = value;
				if (_cmdAddCertificate != null) {
					_cmdAddCertificate.Click += handler;
				}
			}
		}
		internal virtual Panel panel2 {
			get { return _panel2; }
			set { _panel2 = value; }
		}
		internal virtual ListBox ListBox1 {
			get { return _ListBox1; }
			set { _ListBox1 = value; }
		}
		internal virtual CheckBox deletetempfiles {
			get { return _deletetempfiles; }
			set { _deletetempfiles = value; }
		}
		internal virtual Label compte {
			get { return _compte; }
			set { _compte = value; }
		}
		internal virtual Label total {
			get { return _total; }
			set { _total = value; }
		}
		internal virtual RadioButton optPublicKey {
			get { return _optPublicKey; }
			set { _optPublicKey = value; }
		}
		internal virtual RadioButton optMAC {
			get { return _optMAC; }
			set { _optMAC = value; }
		}
		internal virtual Label Label11 {
			get { return _Label11; }
			set { _Label11 = value; }
		}
		internal virtual Label Label12 {
			get { return _Label12; }
			set { _Label12 = value; }
		}
		internal virtual Panel Panel8 {
			get { return _Panel8; }
			set { _Panel8 = value; }
		}
		/// <summary>
		/// The operation codes are the values of OperationType and the case labels of the switches
		/// in PrepareLastPanel and cmdDoIt_Click.
		/// </summary>
		const short OPERATION_ENCRYPTION = 0;
		const short OPERATION_SIGNING = 1;
		const short OPERATION_ENVELOPPE = 2;
		const short OPERATION_VERIFICATION = 3;
		/// <summary>
		/// Algorithm identifiers handed to the library's encryptor and signer, and mapped back to
		/// display names by GetAlgorithmName.
		/// </summary>
		const int ALGORITHM_CNT_RC4 = 28673;
		const int ALGORITHM_CNT_3DES = 28675;
		const int ALGORITHM_CNT_RC2 = 28676;
		const int ALGORITHM_CNT_AES128 = 28677;
		const int ALGORITHM_CNT_AES256 = 28679;
		const int ALGORITHM_DGST_SHA1 = 28929;
		const int ALGORITHM_DGST_MD5 = 28930;
		const int ALGORITHM_DGST_SHA256 = 28932;
		const int ALGORITHM_DGST_SHA384 = 28933;
		const int ALGORITHM_DGST_SHA512 = 28934;
		const int ALGORITHM_MAC_HMACSHA1 = 29441;
		/// <summary>
		/// Current wizard mode; it changes how txtInputFile_TextChanged names outputs, whether
		/// cmdAddCertificate_Click insists on a private key, and which Do method cmdDoIt runs.
		/// </summary>
		short OperationType;
		/// <summary>
		/// One in-memory store shared by the encryptor, signer and verifiers; its index order
		/// matches lstCertificates, which removal relies on.
		/// </summary>
		private SBCustomCertStorage.TElMemoryCertStorage MemoryCertStorage;
		private Panel CurrentPanel;
        /// <summary>
        /// Source path taken from the command line in ZenlaTix_Load; openenveloppe reads it.
        /// </summary>
        public string FichierSource;
		
		private CheckBox _base64check;
		private CheckBox _UNICODEcheck;
		private Label _chemin;
		private Label _filetemp;
		private Button _cmdRemoveSertificate;
		private Label _label2;
		private ListBox _lstCertificates;
		private Button _cmdAddCertificate;
		private Panel _panel2;
		private ListBox _ListBox1;
		private CheckBox _deletetempfiles;
		private Label _compte;
		private Label _total;
		private RadioButton _optPublicKey;
		private RadioButton _optMAC;
		private Label _Label11;
		private Label _Label12;
		private Panel _Panel8;
		private Panel _panel1;
		private Label _label1;
		private Panel _panel6;
		private Label _label8;
		private GroupBox _groupBox1;
		private PictureBox _pictureBox1;
		private Panel _panel5;
		private Label _label7;
		private Label _label9;
		private Label _label10;
		private Panel _panel3;
		private Label _label3;
		private Panel _panel7;
		private Label _label5;
		private Panel _panel4;
		private Label _label4;
		private Button _cmdNext;
		private Button _cmdBack;
		private RadioButton _optVerify;
		private RadioButton _optDecrypt;
		private RadioButton _optSign;
		private RadioButton _optEncrypt;
		private Button _cmdCancel;
		private Button _cmdDoIt;
		private TextBox _txtPreview;
		private RadioButton _optAlgorithm5;
		private RadioButton _optAlgorithm6;
		private RadioButton _optAlgorithm7;
		private RadioButton _optAlgorithm8;
		private Button _cmdBrowseInput;
		private TextBox _txtInputFile;
		private Button _cmdBrowseOutput;
		private RadioButton _optAlgorithm9;
		private RadioButton _optAlgorithm10;
		private TextBox _txtResult;
		private RadioButton _optHashFunction1;
		private RadioButton _optHashFunction2;
		private TextBox _txtOutputFile;
		private OpenFileDialog _OpenDlg;
		private SaveFileDialog _SaveDlg;
		private RadioButton _optHashFunction4;
		private RadioButton _optHashFunction5;
		private RadioButton _optHashFunction3;
		private RadioButton _optHashFunction6;
		private Label _Label6;
		
        public ZenlaTix()
		{
			// Subscribed before InitializeComponent so the handler is in place when the form is
			// first shown; the Load handler then overrides the initial OperationType.
			Load += ZenlaTix_Load;
            
			OperationType = OPERATION_ENCRYPTION;
			
			//This call is required by the Windows Form Designer.
            InitializeComponent();
			// Init must come after InitializeComponent because it repositions the panels that call
			// creates.
			Init();
		}
		
		//Form overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
            // Designer-owned components are only released on an explicit Dispose, not from the
            // finalizer path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
			base.Dispose(disposing);
		}
		
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;
		
		internal virtual Panel panel1 {
			get { return _panel1; }
			set { _panel1 = value; }
		}
		internal virtual Label label1 {
			get { return _label1; }
			set { _label1 = value; }
		}
		internal virtual Panel panel6 {
			get { return _panel6; }
			set { _panel6 = value; }
		}
		internal virtual Label label8 {
			get { return _label8; }
			set { _label8 = value; }
		}
		internal virtual GroupBox groupBox1 {
			get { return _groupBox1; }
			set { _groupBox1 = value; }
		}
		internal virtual PictureBox pictureBox1 {
			get { return _pictureBox1; }
			set { _pictureBox1 = value; }
		}
		internal virtual Panel panel5 {
			get { return _panel5; }
			set { _panel5 = value; }
		}
		internal virtual Label label7 {
			get { return _label7; }
			set { _label7 = value; }
        }
        internal virtual Label label9 {
            get { return _label9; }
			set { _label9 = value; }
        }
        internal virtual Label label10 {
            get { return _label10; }
			set { _label10 = value; }
		}
		internal virtual Panel panel3 {
			get { return _panel3; }
			set { _panel3 = value; }
		}
		internal virtual Label label3 {
			get { return _label3; }
			set { _label3 = value; }
		}
		internal virtual Panel panel7 {
			get { return _panel7; }
			set { _panel7 = value; }
		}
		internal virtual Label label5 {
			get { return _label5; }
			set { _label5 = value; }
		}
		internal virtual Panel panel4 {
			get { return _panel4; }
			set { _panel4 = value; }
		}
		internal virtual Label label4 {
			get { return _label4; }
			set { _label4 = value; }
		}
		internal virtual Button cmdNext {
			get { return _cmdNext; }
			set {
				EventHandler handler = this.cmdNext_Click;
				if (_cmdNext != null) {
					_cmdNext.Click -= handler;
				}
				_cmdNext = value;
				if (_cmdNext != null) {
					_cmdNext.Click += handler;
				}
			}
		}
		internal virtual Button cmdBack {
			get { return _cmdBack; }
			set {
				EventHandler handler = this.cmdBack_Click;
				if (_cmdBack != null) {
					_cmdBack.Click -= handler;
				}
				_cmdBack = value;
				if (_cmdBack != null) {
					_cmdBack.Click += handler;
				}
			}
		}
		internal virtual RadioButton optVerify {
			get { return _optVerify; }
			set { _optVerify = value; }
		}
		internal virtual RadioButton optDecrypt {
			get { return _optDecrypt; }
			set { _optDecrypt = value; }
		}
		internal virtual RadioButton optSign {
			get { return _optSign; }
			set { _optSign = value; }
		}
		internal virtual RadioButton optEncrypt {
			get { return _optEncrypt; }
			set { _optEncrypt = value; }
		}
		internal virtual Button cmdCancel {
			get { return _cmdCancel; }
			set {
				EventHandler handler = this.buttonCancel_Click;
				if (_cmdCancel != null) {
					_cmdCancel.Click -= handler;
				}
				_cmdCancel = value;
				if (_cmdCancel != null) {
					_cmdCancel.Click += handler;
				}
			}
		}
		internal virtual Button cmdDoIt {
			get { return _cmdDoIt; }
			set {
				EventHandler handler = this.cmdDoIt_Click;
				if (_cmdDoIt != null) {
					_cmdDoIt.Click -= handler;
				}
				_cmdDoIt = value;
				if (_cmdDoIt != null) {
					_cmdDoIt.Click += handler;
				}
			}
		}
		internal virtual TextBox txtPreview {
			get { return _txtPreview; }
			set { _txtPreview = value; }
		}
		internal virtual RadioButton optAlgorithm5 {
			get { return _optAlgorithm5; }
			set { _optAlgorithm5 = value; }
		}
		internal virtual RadioButton optAlgorithm6 {
			get { return _optAlgorithm6; }
			set { _optAlgorithm6 = value; }
		}
		internal virtual RadioButton optAlgorithm7 {
			get { return _optAlgorithm7; }
			set { _optAlgorithm7 = value; }
		}
		internal virtual RadioButton optAlgorithm8 {
			get { return _optAlgorithm8; }
			set { _optAlgorithm8 = value; }
		}
		internal virtual Button cmdBrowseInput {
			get { return _cmdBrowseInput; }
			set {
				EventHandler handler = this.cmdBrowseInput_Click;
				if (_cmdBrowseInput != null) {
					_cmdBrowseInput.Click -= handler;
				}
				_cmdBrowseInput = value;
				if (_cmdBrowseInput != null) {
					_cmdBrowseInput.Click += handler;
				}
			}
		}
		internal virtual TextBox txtInputFile {
			get { return _txtInputFile; }
			set {
				EventHandler handler = this.txtInputFile_TextChanged;
				if (_txtInputFile != null) {
					_txtInputFile.TextChanged -= handler;
				}
				_txtInputFile = value;
				if (_txtInputFile != null) {
					_txtInputFile.TextChanged += handler;
				}
			}
		}
		internal virtual Button cmdBrowseOutput {
			get { return _cmdBrowseOutput; }
			set {
				EventHandler handler = this.cmdBrowseOutput_Click;
				if (_cmdBrowseOutput != null) {
					_cmdBrowseOutput.Click -= handler;
				}
				_cmdBrowseOutput = value;
				if (_cmdBrowseOutput != null) {
					_cmdBrowseOutput.Click += handler;
				}
			}
		}
		internal virtual RadioButton optAlgorithm9 {
			get { return _optAlgorithm9; }
			set { _optAlgorithm9 = value; }
		}
		internal virtual RadioButton optAlgorithm10 {
			get { return _optAlgorithm10; }
			set { _optAlgorithm10 = value; }
		}
		internal virtual TextBox txtResult {
			get { return _txtResult; }
			set { _txtResult = value; }
		}
		internal virtual RadioButton optHashFunction1 {
			get { return _optHashFunction1; }
			set { _optHashFunction1 = value; }
		}
		internal virtual RadioButton optHashFunction2 {
			get { return _optHashFunction2; }
			set { _optHashFunction2 = value; }
		}
		internal virtual TextBox txtOutputFile {
			get { return _txtOutputFile; }
			set { _txtOutputFile = value; }
		}
		internal virtual OpenFileDialog OpenDlg {
			get { return _OpenDlg; }
			set { _OpenDlg = value; }
		}
		internal virtual SaveFileDialog SaveDlg {
			get { return _SaveDlg; }
			set { _SaveDlg = value; }
		}
		internal virtual RadioButton optHashFunction4 {
			get { return _optHashFunction4; }
			set { _optHashFunction4 = value; }
		}
		internal virtual RadioButton optHashFunction5 {
			get { return _optHashFunction5; }
			set { _optHashFunction5 = value; }
		}
		internal virtual RadioButton optHashFunction3 {
			get { return _optHashFunction3; }
			set { _optHashFunction3 = value; }
		}
		internal virtual RadioButton optHashFunction6 {
			get { return _optHashFunction6; }
			set { _optHashFunction6 = value; }
		}
		internal virtual Label Label6 {
			get { return _Label6; }
			set { _Label6 = value; }
		}
		
		[System.Diagnostics.DebuggerStepThrough()]private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZenlaTix));
			this.cmdNext = new System.Windows.Forms.Button();
			this.cmdBack = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.deletetempfiles = new System.Windows.Forms.CheckBox();
			this.ListBox1 = new System.Windows.Forms.ListBox();
			this.optVerify = new System.Windows.Forms.RadioButton();
			this.optDecrypt = new System.Windows.Forms.RadioButton();
			this.optSign = new System.Windows.Forms.RadioButton();
			this.optEncrypt = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.panel6 = new System.Windows.Forms.Panel();
			this.cmdDoIt = new System.Windows.Forms.Button();
			this.txtPreview = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.OpenDlg = new System.Windows.Forms.OpenFileDialog();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panel5 = new System.Windows.Forms.Panel();
			this.filetemp = new System.Windows.Forms.Label();
			this.chemin = new System.Windows.Forms.Label();
			this.UNICODEcheck = new System.Windows.Forms.CheckBox();
			this.base64check = new System.Windows.Forms.CheckBox();
			this.cmdBrowseInput = new System.Windows.Forms.Button();
			this.txtInputFile = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.txtOutputFile = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.cmdBrowseOutput = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.optAlgorithm5 = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.optAlgorithm6 = new System.Windows.Forms.RadioButton();
			this.optAlgorithm7 = new System.Windows.Forms.RadioButton();
			this.optAlgorithm8 = new System.Windows.Forms.RadioButton();
			this.optAlgorithm9 = new System.Windows.Forms.RadioButton();
			this.optAlgorithm10 = new System.Windows.Forms.RadioButton();
			this.panel7 = new System.Windows.Forms.Panel();
			this.txtResult = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.optHashFunction6 = new System.Windows.Forms.RadioButton();
			this.optHashFunction3 = new System.Windows.Forms.RadioButton();
			this.optHashFunction5 = new System.Windows.Forms.RadioButton();
			this.optHashFunction4 = new System.Windows.Forms.RadioButton();
			this.optHashFunction1 = new System.Windows.Forms.RadioButton();
			this.label4 = new System.Windows.Forms.Label();
			this.optHashFunction2 = new System.Windows.Forms.RadioButton();
			this.SaveDlg = new System.Windows.Forms.SaveFileDialog();
			this.Label6 = new System.Windows.Forms.Label();
			this.cmdRemoveSertificate = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.lstCertificates = new System.Windows.Forms.ListBox();
			this.cmdAddCertificate = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.compte = new System.Windows.Forms.Label();
			this.total = new System.Windows.Forms.Label();
			this.optPublicKey = new System.Windows.Forms.RadioButton();
			this.optMAC = new System.Windows.Forms.RadioButton();
			this.Label11 = new System.Windows.Forms.Label();
			this.Label12 = new System.Windows.Forms.Label();
			this.Panel8 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.panel6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).BeginInit();
			this.panel5.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel7.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel2.SuspendLayout();
			this.Panel8.SuspendLayout();
			this.SuspendLayout();
			//
			//cmdNext
			//
			this.cmdNext.Location = new System.Drawing.Point(261, 286);
			this.cmdNext.Name = "cmdNext";
			this.cmdNext.Size = new System.Drawing.Size(75, 23);
			this.cmdNext.TabIndex = 22;
			this.cmdNext.Text = "P7S série";
			//
			//cmdBack
			//
			this.cmdBack.Location = new System.Drawing.Point(161, 286);
			this.cmdBack.Name = "cmdBack";
			this.cmdBack.Size = new System.Drawing.Size(75, 24);
			this.cmdBack.TabIndex = 21;
			this.cmdBack.Text = "X7S série";
			//
			//panel1
			//
			this.panel1.Controls.Add(this.deletetempfiles);
			this.panel1.Controls.Add(this.ListBox1);
			this.panel1.Controls.Add(this.optVerify);
			this.panel1.Controls.Add(this.optDecrypt);
			this.panel1.Controls.Add(this.optSign);
			this.panel1.Controls.Add(this.optEncrypt);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Location = new System.Drawing.Point(136, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(304, 272);
			this.panel1.TabIndex = 20;
			//
			//deletetempfiles
			//
			this.deletetempfiles.AutoSize = true;
			this.deletetempfiles.Checked = true;
			this.deletetempfiles.CheckState = System.Windows.Forms.CheckState.Checked;
			this.deletetempfiles.Location = new System.Drawing.Point(11, 246);
			this.deletetempfiles.Name = "deletetempfiles";
			this.deletetempfiles.Size = new System.Drawing.Size(192, 17);
			this.deletetempfiles.TabIndex = 6;
			this.deletetempfiles.Text = "Supprimer les fichiers intermédiaires";
			this.deletetempfiles.UseVisualStyleBackColor = true;
			//
			//ListBox1
			//
			this.ListBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(0));
			this.ListBox1.FormattingEnabled = true;
			this.ListBox1.Location = new System.Drawing.Point(11, 14);
			this.ListBox1.Name = "ListBox1";
			this.ListBox1.Size = new System.Drawing.Size(277, 225);
			this.ListBox1.TabIndex = 5;
			//
			//optVerify
			//
			this.optVerify.Checked = true;
			this.optVerify.Location = new System.Drawing.Point(69, 93);
			this.optVerify.Name = "optVerify";
			this.optVerify.Size = new System.Drawing.Size(176, 52);
			this.optVerify.TabIndex = 4;
			this.optVerify.TabStop = true;
			this.optVerify.Text = "Verifier la Signature, et extraire les données cryptées.";
			//
			//optDecrypt
			//
			this.optDecrypt.Location = new System.Drawing.Point(69, 151);
			this.optDecrypt.Name = "optDecrypt";
			this.optDecrypt.Size = new System.Drawing.Size(212, 24);
			this.optDecrypt.TabIndex = 3;
			this.optDecrypt.Text = "Ouvrir une enveloppe Digitale";
			//
			//optSign
			//
			this.optSign.Location = new System.Drawing.Point(3, 208);
			this.optSign.Name = "optSign";
			this.optSign.Size = new System.Drawing.Size(128, 24);
			this.optSign.TabIndex = 2;
			this.optSign.Text = "Digitally sign file";
			this.optSign.Visible = false;
			//
			//optEncrypt
			//
			this.optEncrypt.Location = new System.Drawing.Point(3, 176);
			this.optEncrypt.Name = "optEncrypt";
			this.optEncrypt.Size = new System.Drawing.Size(136, 24);
			this.optEncrypt.TabIndex = 1;
			this.optEncrypt.Text = "Encrypt File";
			this.optEncrypt.Visible = false;
			//
			//label1
			//
			this.label1.Location = new System.Drawing.Point(24, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(264, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Pressez Suivant pour continuer:";		
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			//cmdCancel
			//
			this.cmdCancel.Location = new System.Drawing.Point(365, 287);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(75, 23);
			this.cmdCancel.TabIndex = 23;
			this.cmdCancel.Text = "Cancel";
			//
			//panel6
			//
			this.panel6.Controls.Add(this.cmdDoIt);
			this.panel6.Controls.Add(this.txtPreview);
			this.panel6.Controls.Add(this.label8);
			this.panel6.Location = new System.Drawing.Point(704, 8);
			this.panel6.Name = "panel6";
			this.panel6.Size = new System.Drawing.Size(304, 272);
			this.panel6.TabIndex = 12;
			this.panel6.Visible = false;
			//
			//cmdDoIt
			//
			this.cmdDoIt.Location = new System.Drawing.Point(104, 192);
			this.cmdDoIt.Name = "cmdDoIt";
			this.cmdDoIt.Size = new System.Drawing.Size(112, 23);
			this.cmdDoIt.TabIndex = 3;
			this.cmdDoIt.Text = "text";
			//
			//txtPreview
			//
			this.txtPreview.BackColor = System.Drawing.SystemColors.Window;
			this.txtPreview.Location = new System.Drawing.Point(32, 72);
			this.txtPreview.Multiline = true;
			this.txtPreview.Name = "txtPreview";
			this.txtPreview.ReadOnly = true;
			this.txtPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtPreview.Size = new System.Drawing.Size(256, 112);
			this.txtPreview.TabIndex = 2;
			//
			//label8
			//
			this.label8.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label8.Location = new System.Drawing.Point(24, 24);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(264, 40);
			this.label8.TabIndex = 1;
			this.label8.Text = "text";
			//
			//groupBox1
			//
			this.groupBox1.ForeColor = System.Drawing.SystemColors.Control;
			this.groupBox1.Location = new System.Drawing.Point(2, 283);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(450, 3);
			this.groupBox1.TabIndex = 19;
			this.groupBox1.TabStop = false;
			//
			//pictureBox1
			//
			this.pictureBox1.Image = (System.Drawing.Image)resources.GetObject("pictureBox1.Image");
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(129, 286);
			this.pictureBox1.TabIndex = 18;
			this.pictureBox1.TabStop = false;
			//
			//panel5
			//
			this.panel5.Controls.Add(this.filetemp);
			this.panel5.Controls.Add(this.chemin);
			this.panel5.Controls.Add(this.UNICODEcheck);
			this.panel5.Controls.Add(this.base64check);
			this.panel5.Controls.Add(this.cmdBrowseInput);
			this.panel5.Controls.Add(this.txtInputFile);
			this.panel5.Controls.Add(this.label7);
			this.panel5.Controls.Add(this.label9);
			this.panel5.Controls.Add(this.txtOutputFile);
			this.panel5.Controls.Add(this.label10);
			this.panel5.Controls.Add(this.cmdBrowseOutput);
			this.panel5.Location = new System.Drawing.Point(266, 330);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(304, 240);
			this.panel5.TabIndex = 13;
			this.panel5.Visible = false;
			//
			//filetemp
			//
			this.filetemp.Location = new System.Drawing.Point(8, 220);
			this.filetemp.Name = "filetemp";
			this.filetemp.Size = new System.Drawing.Size(272, 18);
			this.filetemp.TabIndex = 8;
			this.filetemp.Visible = false;
			//
			//chemin
			//
			this.chemin.Location = new System.Drawing.Point(16, 150);
			this.chemin.Name = "chemin";
			this.chemin.Size = new System.Drawing.Size(272, 18);
			this.chemin.TabIndex = 7;
			//
			//UNICODEcheck
			//
			this.UNICODEcheck.AutoSize = true;
			this.UNICODEcheck.Checked = true;
			this.UNICODEcheck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.UNICODEcheck.Location = new System.Drawing.Point(13, 200);
			this.UNICODEcheck.Name = "UNICODEcheck";
			this.UNICODEcheck.Size = new System.Drawing.Size(288, 17);
			this.UNICODEcheck.TabIndex = 6;
			this.UNICODEcheck.Text = "Fichier UNICODE  (Traduire en Ascii Après Décryptage)";
			this.UNICODEcheck.ThreeState = true;
			this.UNICODEcheck.UseVisualStyleBackColor = true;
			//
			//base64check
			//
			this.base64check.AutoSize = true;
			this.base64check.Checked = true;
			this.base64check.CheckState = System.Windows.Forms.CheckState.Checked;
			this.base64check.Location = new System.Drawing.Point(13, 177);
			this.base64check.Name = "base64check";
			this.base64check.Size = new System.Drawing.Size(269, 17);
			this.base64check.TabIndex = 5;
			this.base64check.Text = "Fichier encodé en B64 (décoder avant Décryptage)";
			this.base64check.ThreeState = true;
			this.base64check.UseVisualStyleBackColor = true;
			//
			//cmdBrowseInput
			//
			this.cmdBrowseInput.Location = new System.Drawing.Point(241, 70);
			this.cmdBrowseInput.Name = "cmdBrowseInput";
			this.cmdBrowseInput.Size = new System.Drawing.Size(32, 23);
			this.cmdBrowseInput.TabIndex = 4;
			this.cmdBrowseInput.Text = "...";
			//
			//txtInputFile
			//
			this.txtInputFile.Location = new System.Drawing.Point(19, 72);
			this.txtInputFile.Name = "txtInputFile";
			this.txtInputFile.Size = new System.Drawing.Size(216, 20);
			this.txtInputFile.TabIndex = 3;
			//
			//label7
			//
			this.label7.Location = new System.Drawing.Point(16, 53);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(192, 16);
			this.label7.TabIndex = 2;
			this.label7.Text = "Format F ou Enveloppe crypté(e):";
			//
			//label9
			//
			this.label9.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label9.Location = new System.Drawing.Point(16, 13);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(264, 40);
			this.label9.TabIndex = 1;
			this.label9.Text = "Sélectionnez le fichier source, et spécifiez une destination.";
			//
			//txtOutputFile
			//
			
			this.txtOutputFile.Location = new System.Drawing.Point(19, 115);
			this.txtOutputFile.Name = "txtOutputFile";
			this.txtOutputFile.Size = new System.Drawing.Size(216, 20);
			this.txtOutputFile.TabIndex = 3;
			//
			//label10
			//
			this.label10.Location = new System.Drawing.Point(16, 96);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(208, 16);
			this.label10.TabIndex = 2;
			this.label10.Text = "Données décryptées:";
			//
			//cmdBrowseOutput
			//
			this.cmdBrowseOutput.Location = new System.Drawing.Point(241, 113);
			this.cmdBrowseOutput.Name = "cmdBrowseOutput";
			this.cmdBrowseOutput.Size = new System.Drawing.Size(32, 23);
			this.cmdBrowseOutput.TabIndex = 4;
			this.cmdBrowseOutput.Text = "...";
			//
			//panel3
			//
			this.panel3.Controls.Add(this.optAlgorithm5);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.optAlgorithm6);
			this.panel3.Controls.Add(this.optAlgorithm7);
			this.panel3.Controls.Add(this.optAlgorithm8);
			this.panel3.Controls.Add(this.optAlgorithm9);
			this.panel3.Controls.Add(this.optAlgorithm10);
			this.panel3.Location = new System.Drawing.Point(8, 336);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(29, 32);
			this.panel3.TabIndex = 17;
			this.panel3.Visible = false;
			//
			//optAlgorithm5
			//
			this.optAlgorithm5.Checked = true;
			this.optAlgorithm5.Location = new System.Drawing.Point(64, 64);
			this.optAlgorithm5.Name = "optAlgorithm5";
			this.optAlgorithm5.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm5.TabIndex = 2;
			this.optAlgorithm5.TabStop = true;
			this.optAlgorithm5.Text = "Triple DES (168 bits)";
			//
			//label3
			//
			this.label3.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label3.Location = new System.Drawing.Point(20, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(264, 40);
			this.label3.TabIndex = 1;
			this.label3.Text = "Please chhose encryption algorithm which should be used to encrypt data";			
			//
			//optAlgorithm6
			//
			this.optAlgorithm6.Location = new System.Drawing.Point(64, 96);
			this.optAlgorithm6.Name = "optAlgorithm6";
			this.optAlgorithm6.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm6.TabIndex = 2;
			this.optAlgorithm6.Text = "RC4 (128 bits)";
			//
			//optAlgorithm7
			//
			this.optAlgorithm7.Location = new System.Drawing.Point(64, 128);
			this.optAlgorithm7.Name = "optAlgorithm7";
			this.optAlgorithm7.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm7.TabIndex = 2;
			this.optAlgorithm7.Text = "RC4 (40 bits)";
			//
			//optAlgorithm8
			//
			this.optAlgorithm8.Location = new System.Drawing.Point(64, 160);
			this.optAlgorithm8.Name = "optAlgorithm8";
			this.optAlgorithm8.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm8.TabIndex = 2;
			this.optAlgorithm8.Text = "RC2 (128 bits)";
			//
			//optAlgorithm9
			//
			this.optAlgorithm9.Location = new System.Drawing.Point(64, 192);
			this.optAlgorithm9.Name = "optAlgorithm9";
			this.optAlgorithm9.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm9.TabIndex = 2;
			this.optAlgorithm9.Text = "AES (128 bits)";
			//
			//optAlgorithm10
			//
			this.optAlgorithm10.Location = new System.Drawing.Point(64, 224);
			this.optAlgorithm10.Name = "optAlgorithm10";
			this.optAlgorithm10.Size = new System.Drawing.Size(168, 24);
			this.optAlgorithm10.TabIndex = 2;
			this.optAlgorithm10.Text = "AES (256 bits)";
			//
			//panel7
			//
			this.panel7.Controls.Add(this.txtResult);
			this.panel7.Controls.Add(this.label5);
			this.panel7.Location = new System.Drawing.Point(576, 328);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(304, 272);
			this.panel7.TabIndex = 16;
			this.panel7.Visible = false;
			//
			//txtResult
			//
			this.txtResult.BackColor = System.Drawing.SystemColors.Window;
			this.txtResult.Location = new System.Drawing.Point(32, 64);
			this.txtResult.Multiline = true;
			this.txtResult.Name = "txtResult";
			this.txtResult.ReadOnly = true;
			this.txtResult.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtResult.Size = new System.Drawing.Size(240, 152);
			this.txtResult.TabIndex = 1;
			this.txtResult.Text = "textBoxResult";
			this.txtResult.Visible = false;
			//
			//label5
			//
			this.label5.Location = new System.Drawing.Point(32, 32);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(240, 32);
			this.label5.TabIndex = 0;
			this.label5.Text = "label5";
			//
			//panel4
			//
			this.panel4.Controls.Add(this.optHashFunction6);
			this.panel4.Controls.Add(this.optHashFunction3);
			this.panel4.Controls.Add(this.optHashFunction5);
			this.panel4.Controls.Add(this.optHashFunction4);
			this.panel4.Controls.Add(this.optHashFunction1);
			this.panel4.Controls.Add(this.label4);
			this.panel4.Controls.Add(this.optHashFunction2);
			this.panel4.Location = new System.Drawing.Point(8, 371);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(26, 25);
			this.panel4.TabIndex = 15;
			this.panel4.Visible = false;
			//
			//optHashFunction6
			//
			this.optHashFunction6.Location = new System.Drawing.Point(112, 224);
			this.optHashFunction6.Name = "optHashFunction6";
			this.optHashFunction6.Size = new System.Drawing.Size(104, 24);
			this.optHashFunction6.TabIndex = 6;
			this.optHashFunction6.Text = "HMAC-SHA1";
			//
			//optHashFunction3
			//
			this.optHashFunction3.Location = new System.Drawing.Point(112, 128);
			this.optHashFunction3.Name = "optHashFunction3";
			this.optHashFunction3.Size = new System.Drawing.Size(104, 24);
			this.optHashFunction3.TabIndex = 5;
			this.optHashFunction3.Text = "SHA256";
			//
			//optHashFunction5
			//
			this.optHashFunction5.Location = new System.Drawing.Point(112, 192);
			this.optHashFunction5.Name = "optHashFunction5";
			this.optHashFunction5.Size = new System.Drawing.Size(104, 24);
			this.optHashFunction5.TabIndex = 4;
			this.optHashFunction5.Text = "SHA512";
			//
			//optHashFunction4
			//
			this.optHashFunction4.Location = new System.Drawing.Point(112, 160);
			this.optHashFunction4.Name = "optHashFunction4";
			this.optHashFunction4.Size = new System.Drawing.Size(104, 24);
			this.optHashFunction4.TabIndex = 3;
			this.optHashFunction4.Text = "SHA384";
			//
			//optHashFunction1
			//
			this.optHashFunction1.Checked = true;
			this.optHashFunction1.Location = new System.Drawing.Point(112, 64);
			this.optHashFunction1.Name = "optHashFunction1";
			this.optHashFunction1.Size = new System.Drawing.Size(56, 24);
			this.optHashFunction1.TabIndex = 2;
			this.optHashFunction1.TabStop = true;
			this.optHashFunction1.Text = "MD5";
			//
			//label4
			//
			this.label4.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label4.Location = new System.Drawing.Point(24, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(264, 40);
			this.label4.TabIndex = 1;
			this.label4.Text = "Please choose hash function which should be used to calculate message digest on input data";						
			//
			//optHashFunction2
			//
			this.optHashFunction2.Location = new System.Drawing.Point(112, 96);
			this.optHashFunction2.Name = "optHashFunction2";
			this.optHashFunction2.Size = new System.Drawing.Size(56, 24);
			this.optHashFunction2.TabIndex = 2;
			this.optHashFunction2.Text = "SHA1";
			//
			//Label6
			//
			this.Label6.Location = new System.Drawing.Point(185, 351);
			this.Label6.Name = "Label6";
			this.Label6.Size = new System.Drawing.Size(21, 32);
			this.Label6.TabIndex = 0;
			this.Label6.Text = "Please choose the type of signature you would like to create:";
			//
			//cmdRemoveSertificate
			//
			this.cmdRemoveSertificate.Location = new System.Drawing.Point(176, 203);
			this.cmdRemoveSertificate.Name = "cmdRemoveSertificate";
			this.cmdRemoveSertificate.Size = new System.Drawing.Size(112, 23);
			this.cmdRemoveSertificate.TabIndex = 2;
			this.cmdRemoveSertificate.Text = "Remove Certificate";
			//
			//label2
			//
			this.label2.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.label2.Location = new System.Drawing.Point(24, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(264, 56);
			this.label2.TabIndex = 0;
			this.label2.Text = "text";
			//
			//lstCertificates
			//
			this.lstCertificates.Location = new System.Drawing.Point(16, 80);
			this.lstCertificates.Name = "lstCertificates";
			this.lstCertificates.Size = new System.Drawing.Size(272, 121);
			this.lstCertificates.TabIndex = 1;
			//
			//cmdAddCertificate
			//
			this.cmdAddCertificate.Location = new System.Drawing.Point(61, 203);
			this.cmdAddCertificate.Name = "cmdAddCertificate";
			this.cmdAddCertificate.Size = new System.Drawing.Size(112, 23);
			this.cmdAddCertificate.TabIndex = 2;
			this.cmdAddCertificate.Text = "Add Certificate";
			//
			//panel2
			//
			this.panel2.Controls.Add(this.cmdAddCertificate);
			this.panel2.Controls.Add(this.lstCertificates);
			this.panel2.Controls.Add(this.label2);
			this.panel2.Controls.Add(this.cmdRemoveSertificate);
			this.panel2.Location = new System.Drawing.Point(63, 347);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(34, 47);
			this.panel2.TabIndex = 14;
			this.panel2.Visible = false;
			//
			//compte
			//
			this.compte.AutoSize = true;
			this.compte.BackColor = System.Drawing.Color.Black;
			this.compte.Font = new System.Drawing.Font("Verdana", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(0));
			this.compte.ForeColor = System.Drawing.Color.White;
			this.compte.Location = new System.Drawing.Point(27, 101);
			this.compte.Name = "compte";
			this.compte.Size = new System.Drawing.Size(0, 23);
			this.compte.TabIndex = 25;
			//
			//total
			//
			this.total.AutoSize = true;
			this.total.BackColor = System.Drawing.Color.Black;
			this.total.Font = new System.Drawing.Font("Verdana", 14.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, System.Convert.ToByte(0));
			this.total.ForeColor = System.Drawing.Color.White;
			this.total.Location = new System.Drawing.Point(27, 130);
			this.total.Name = "total";
			this.total.Size = new System.Drawing.Size(0, 23);
			this.total.TabIndex = 26;
			//
			//optPublicKey
			//
			this.optPublicKey.Checked = true;
			this.optPublicKey.Location = new System.Drawing.Point(32, 56);
			this.optPublicKey.Name = "optPublicKey";
			this.optPublicKey.Size = new System.Drawing.Size(200, 24);
			this.optPublicKey.TabIndex = 1;
			this.optPublicKey.TabStop = true;
			this.optPublicKey.Text = "Public key signature";
			//
			//optMAC
			//
			this.optMAC.Location = new System.Drawing.Point(32, 152);
			this.optMAC.Name = "optMAC";
			this.optMAC.Size = new System.Drawing.Size(240, 24);
			this.optMAC.TabIndex = 2;
			this.optMAC.Text = "MAC (message authentication code)";
			//
			//Label11
			//
			this.Label11.Location = new System.Drawing.Point(48, 88);
			this.Label11.Name = "Label11";
			this.Label11.Size = new System.Drawing.Size(240, 64);
			this.Label11.TabIndex = 3;
			this.Label11.Text = "The source data is signed using your private key. Everyone who has your public certificate is able to verify whether the signature is correct.";			
			//
			//Label12
			//
			this.Label12.Location = new System.Drawing.Point(48, 184);
			this.Label12.Name = "Label12";
			this.Label12.Size = new System.Drawing.Size(240, 88);
			this.Label12.TabIndex = 4;
			this.Label12.Text = resources.GetString("Label12.Text");
			//
			//Panel8
			//
			this.Panel8.Controls.Add(this.Label12);
			this.Panel8.Controls.Add(this.Label11);
			this.Panel8.Controls.Add(this.optMAC);
			this.Panel8.Controls.Add(this.optPublicKey);
			this.Panel8.Location = new System.Drawing.Point(120, 352);
			this.Panel8.Name = "Panel8";
			this.Panel8.Size = new System.Drawing.Size(45, 55);
			this.Panel8.TabIndex = 24;
			this.Panel8.Visible = false;
			//
			//ZenlaTix
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1028, 744);
			this.Controls.Add(this.total);
			this.Controls.Add(this.compte);
			this.Controls.Add(this.panel5);
			this.Controls.Add(this.Panel8);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.Label6);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel6);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panel7);
			this.Controls.Add(this.panel4);
			this.Controls.Add(this.cmdNext);
			this.Controls.Add(this.cmdBack);
			this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			this.Name = "ZenlaTix";
			this.Text = "ZenlaTix V1.1";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel6.ResumeLayout(false);
			this.panel6.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.pictureBox1).EndInit();
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.panel7.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.Panel8.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		
		/// <summary>
		/// Stacks every wizard panel at panel1's position and shrinks the window, so the designer's
		/// spread-out panels overlap and only the visible one shows.
		/// </summary>
		private void Init()
		{
			// Called before the certificate storage below is created, so the license is registered
			// ahead of the other library objects this form builds.
			SBUtils.__Global.SetLicenseKey(SBUtils.__Global.BytesOfString("YOUR_LICENSE_KEY"));
			CurrentPanel = panel1;
			
			// The designer's 1028x744 client size only leaves room to lay panels out side by side;
			// at run time the window is cut back to the wizard size.
			Size = new Size(456, 348);
			panel2.Location = panel1.Location;
			panel3.Location = panel1.Location;
			panel4.Location = panel1.Location;
			panel5.Location = panel1.Location;
			panel6.Location = panel1.Location;
			panel7.Location = panel1.Location;
			Panel8.Location = panel1.Location;
			
			
			// Starts empty; certificates only enter it through cmdAddCertificate_Click.
			MemoryCertStorage = new SBCustomCertStorage.TElMemoryCertStorage();
		}
		
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		
		/// <summary>
		/// Fills the summary panel for the envelope and verification modes only. For encryption or
		/// signing, label8, cmdDoIt and txtPreview keep their previous text. It always returns
		/// true.
		/// </summary>
		private bool PrepareLastPanel()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			
			switch (OperationType) {
				case OPERATION_ENVELOPPE:
					label8.Text = "Prêt à ouvrir l'enveloppe. Vérifiez les options";
					cmdDoIt.Text = "Ouverture";
					text.Append("Enveloppe à décrypter: ");
					text.Append(txtInputFile.Text);
					text.Append("\r\n");
					text.Append("Fichier à créer: ");
					text.Append(txtOutputFile.Text);
					text.Append("\r\n");
					txtPreview.Text = text.ToString();
					break;
				case OPERATION_VERIFICATION:
					label8.Text = "Prêt à démarrer la vérification. Vérifiez les Options.";
					cmdDoIt.Text = "Verification/Extraction.";
					text.Append("Fichier à vérifier:");
					text.Append(txtInputFile.Text);
					text.Append("\r\n");
					text.Append("Fichier destination: ");
					text.Append(txtOutputFile.Text);
					text.Append("\r\n");
					txtPreview.Text = text.ToString();
					break;
			}
			
			
			return true;
		}
		
		
		/// <summary>
		/// Returns the caption of the first checked algorithm option, or an empty string when none
		/// is checked.
		/// </summary>
		private string GetEncryptAlgorithmName()
		{
			if (optAlgorithm5.Checked)
				return optAlgorithm5.Text;
			else if (optAlgorithm6.Checked)
				return optAlgorithm6.Text;
			else if (optAlgorithm7.Checked)
				return optAlgorithm7.Text;
			else if (optAlgorithm8.Checked)
				return optAlgorithm8.Text;
			else if (optAlgorithm9.Checked)
				return optAlgorithm9.Text;
			else if (optAlgorithm10.Checked)
				return optAlgorithm10.Text;
			else 
				return "";
		}
		
		
		/// <summary>
		/// Builds a text report with one block per certificate, numbered from 1, giving the issuer
		/// and subject C, L, O and CN fields and whether a private key could be exported.
		/// </summary>
		private string GetCertificatesInfo(SBCustomCertStorage.TElCustomCertStorage Storage)
		{
			int keyLen = 0;
			int count, i;
			byte[] keyBuf;
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			
			
			count = Storage.Count;
			
			for (i = 0; i <= count - 1; i++)
			{
				var cert = Storage.get_Certificates(i);
				
				text.Append("Certificate #");
				text.Append(i + 1);
				text.Append("\r\n");
				
				text.Append("Issuer: C=");
				text.Append(cert.IssuerName.Country);
				text.Append(", L=");
				text.Append(cert.IssuerName.Locality);
				text.Append(", O=");
				text.Append(cert.IssuerName.Organization);
				text.Append(", CN=");
				text.Append(cert.IssuerName.CommonName);
				text.Append("\r\n");
				
				text.Append("Subject: C=");
				text.Append(cert.SubjectName.Country);
				text.Append(", L=");
				text.Append(cert.SubjectName.Locality);
				text.Append(", O=");
				text.Append(cert.SubjectName.Organization);
				text.Append(", CN=");
				text.Append(cert.SubjectName.CommonName);
				text.Append("\r\n");
				
				keyBuf = null;
				// With a null buffer the call reports the key size through keyLen; a value above
				// zero is read as "private key present".
				cert.SaveKeyToBuffer(ref keyBuf, ref keyLen);
				
				if (keyLen > 0)
					text.Append("Private key available\r\n");
				else
					text.Append("Private key is not available\r\n");
			}
			
			return text.ToString();
		}
		
		/// <summary>
		/// Switches to envelope mode and reprocesses the command-line file held in FichierSource.
		/// </summary>
		private void cmdBack_Click(System.Object sender, System.EventArgs e)
		{
			OperationType = OPERATION_ENVELOPPE;
			openenveloppe(My.MyProject.Computer.FileSystem.CurrentDirectory);
		}
		
		/// <summary>
		/// Batch-verifies every .P7S file under a fixed folder. When the folder is missing, only
		/// the mode changes.
		/// </summary>
		private void cmdNext_Click(System.Object sender, System.EventArgs e)
		{
			OperationType = OPERATION_VERIFICATION;
			if (My.MyProject.Computer.FileSystem.DirectoryExists(@"Y:\Details\se\1"))
				serialUnsign(@"Y:\Details\se\1");
		
		}
		
		private void cmdAddCertificate_Click(System.Object sender, System.EventArgs e)
		{
			int keyLen = 0;
			string password;
			
			OpenDlg.Title = "Select certificate file";
			// FilterIndex is 1-based in this filter order: 1 is PEM, 2 is DER and 3 is PFX, which
			// the branches below depend on.
			OpenDlg.Filter = "PEM-encoded certificate (*.pem)|*.PEM|DER-encoded certificate (*.cer)|*.CER|PFX-encoded certificate (*.pfx)|*.PFX";
			OpenDlg.FileName = "";
			
			if (OpenDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				byte[] buf = null;
				SBX509.TElX509Certificate cert = new SBX509.TElX509Certificate();
				FileStream inputStream = null;
				
				try {
					FileInfo fInfo = new FileInfo(OpenDlg.FileName);
					
					buf = new byte[fInfo.Length];
					
					inputStream = new FileStream(OpenDlg.FileName, FileMode.Open);
					// The whole file is read into a buffer sized from FileInfo.Length. Any read
					// error ends the handler silently.
					inputStream.Read(buf, 0, buf.Length);
				}
				catch (Exception) {
					return;
				} finally {
					if (inputStream != null) {
						inputStream.Close();
					}
				}
				
				StringQueryForm queryForm = new StringQueryForm(true);
				queryForm.Text = "Enter password";
				queryForm.Description = "Enter password for private key:";
				
				// PFX and PEM loads ask for a password first; cancelling the prompt abandons the
				// certificate. DER loads need no password.
				if (OpenDlg.FilterIndex == 3)
				{
					if (queryForm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
					{
						return;
					}
					
					password = queryForm.TextBox;
					
					cert.LoadFromBufferPFX(buf, password);
				}
				else if (OpenDlg.FilterIndex == 1)
				{
					if (queryForm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
					{
						return;
					}
					
					password = queryForm.TextBox;
					
					cert.LoadFromBufferPEM(buf, password);
				}
				else if (OpenDlg.FilterIndex == 2)
				{
					cert.LoadFromBuffer(buf);
				}
				else
				{
					return;
				}
				
				
				bool keyAdded = false;
				// Only the envelope and signing modes need a private key. Other modes add the
				// certificate as loaded.
				if (OperationType == OPERATION_ENVELOPPE || OperationType == OPERATION_SIGNING)
				{
					buf = new byte[1];
					// A 1-byte buffer probes for an embedded key; keyLen staying 0 means the
					// certificate carries no private key, so a separate key file is requested.
					cert.SaveKeyToBuffer(ref buf, ref keyLen);
					if (keyLen == 0)
					{
						OpenDlg.Title = "Select the corresponding private key file";
						OpenDlg.Filter = "PEM-encoded key (*.pem)|*.PEM|DER-encoded key (*.der)|*.DER";
						OpenDlg.FileName = "";
						
						if (OpenDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
						{
							try {
								FileInfo fInfo = new FileInfo(OpenDlg.FileName);
								
								buf = new byte[fInfo.Length];
								inputStream = new FileStream(OpenDlg.FileName, FileMode.Open);
								inputStream.Read(buf, 0, buf.Length);
							}
							catch (Exception) {
								return;
							} finally {
								if (inputStream != null) {
									inputStream.Close();
								}
							}
						}
						
						// The key dialog's FilterIndex 1 is PEM and needs a password; any other
						// index loads the key as DER.
						if (OpenDlg.FilterIndex == 1)
						{
							if (queryForm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
							{
								return;
							}
							
							password = queryForm.TextBox;
							
							cert.LoadKeyFromBufferPEM(buf, password);
						}
						else
						{
							cert.LoadKeyFromBuffer(buf);
						}
						
						// Re-probes after loading, so keyAdded is only true if the key file
						// actually attached a key.
						keyLen = 0;
						buf = new byte[1];
						cert.SaveKeyToBuffer(ref buf, ref keyLen);
						
						if (keyLen > 0)
							keyAdded = true;
					}
					else
					{
						keyAdded = true;
					}
				}
				
				// In envelope mode a certificate without a private key is refused. Signing mode
				// adds it either way.
				if (OperationType == OPERATION_ENVELOPPE && !keyAdded)
					System.Windows.Forms.MessageBox.Show("Private key was not loaded, certificate ignored.", "Messages Demo", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				else
				{
					MemoryCertStorage.Add(cert, true);
					RefreshCertificateListbox();
				}
			}
		}
		
		
		private void cmdRemoveSertificate_Click(System.Object sender, System.EventArgs e)
		{
			// Needs a selected row; the list index is used directly as the storage index, which
			// holds because RefreshCertificateListbox fills rows in storage order.
			if (!(lstCertificates.SelectedIndex < 0))
			{
				MemoryCertStorage.Remove(lstCertificates.SelectedIndex);
				RefreshCertificateListbox();
			}
		}
		

		
		/// <summary>
		/// Rebuilds the list from scratch, one subject common name per stored certificate, keeping
		/// row i equal to storage entry i.
		/// </summary>
		private void RefreshCertificateListbox()
		{
			lstCertificates.Items.Clear();
			
			
			int count = MemoryCertStorage.Count;
			
			for (int a = 0; a <= count - 1; a++)
			{
				lstCertificates.Items.Add(MemoryCertStorage.get_Certificates(a).SubjectName.CommonName);
			}
		}
		
		private void cmdBrowseInput_Click(System.Object sender, System.EventArgs e)
		{
			OpenDlg.Title = "Select input file";
			OpenDlg.Filter = "All files (*.*)|*.*";
			OpenDlg.FileName = "";
			
			if (OpenDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
			{
				// Only the bare file name goes into txtInputFile; the folder goes to chemin and is
				// not joined back, so later reads resolve the name against the current directory.
				chemin.Text = Path.GetDirectoryName(OpenDlg.FileName);
				filetemp.Text = Path.GetFileName(OpenDlg.FileName);
				txtInputFile.Text = Path.GetFileName(OpenDlg.FileName);
			}
		}
		
		private void cmdBrowseOutput_Click(System.Object sender, System.EventArgs e)
		{
			SaveDlg.Title = "Select output file";
			SaveDlg.Filter = "All files (*.*)|*.*";
			SaveDlg.FileName = "";
			
			if (SaveDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				txtOutputFile.Text = SaveDlg.FileName;
		}
		
		private void cmdDoIt_Click(System.Object sender, System.EventArgs e)
		{
			// Dispatches on the mode set earlier; codes outside the four constants do nothing.
			switch (OperationType)
			{
				case OPERATION_ENCRYPTION:
					DoEncryption();
					break;
				case OPERATION_SIGNING:
					DoSigning();
					break;
				case OPERATION_ENVELOPPE:
					DoDecryption();
					break;
				case OPERATION_VERIFICATION:
					DoVerification();
					break;
			}
		}
		
		
		/// <summary>
		/// Reads the file named in filetemp.Text, not txtInputFile, so callers must set filetemp
		/// first. On failure it shows the error and returns null, and callers stop on null.
		/// </summary>
		private byte[] ReadSource()
		{
			FileStream inputStream = null;
			try
			{
				FileInfo fInfo = new FileInfo(filetemp.Text);
				
				byte[] buf = new byte[fInfo.Length];
				
				inputStream = new FileStream(filetemp.Text, FileMode.Open);
				inputStream.Read(buf, 0, buf.Length);
				
				return buf;
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Messages Demo", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
				return null;
			}
			finally
			{
				if (inputStream != null)
				{
					inputStream.Close();
				}
			}
		}
		
		/// <summary>
		/// Writes the first size bytes of buf to txtOutputFile.Text, replacing any existing file;
		/// errors are only shown in a message box.
		/// </summary>
		private void WriteDestination(byte[] buf, int size)
		{
			FileStream outputStream = null;
			try
			{
				outputStream = new FileStream(txtOutputFile.Text, FileMode.Create);
				outputStream.Write(buf, 0, size);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Messages Demo", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			}
			finally
			{
				if (outputStream != null)
				{
					outputStream.Close();
				}
			}
		}
		
		/// <summary>
		/// Encrypts the source for the certificates in MemoryCertStorage using the selected
		/// algorithm, then switches to the result panel.
		/// </summary>
		private void DoEncryption()
		{
			SBMessages.TElMessageEncryptor enc = new SBMessages.TElMessageEncryptor();
			
			enc.CertStorage = MemoryCertStorage;
			SetEncryptAlgorithm(enc);
			
			byte[] buf = ReadSource();
			if (buf == null)
			{
				return;
			}
			
			cmdBack.Enabled = false;
			cmdCancel.Enabled = false;
			cmdDoIt.Enabled = false;
			
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			
			int size = 0;
			byte[] result = null;
			// First call with a null buffer only reports the needed output length in size; the
			// buffer is then allocated and the second call does the real work. The same two-pass
			// pattern is used by the signer and verifiers below.
			enc.Encrypt(buf, ref result, ref size);
			result = new byte[size];
			
			int res = enc.Encrypt(buf, ref result, ref size);
			// A return value of 0 means success; any other value is shown as an error number.
			if (res == 0)
				WriteDestination(result, size);
			
			if (res == 0)
				label5.Text = "The operation was completed successfully";
			else
				label5.Text = "Error #" + res.ToString() + " occured while encrypting";
			
			panel6.Hide();
			panel7.Show();
			
			this.Cursor = System.Windows.Forms.Cursors.Default;
			
			cmdCancel.Text = "Finish";
			cmdCancel.Enabled = true;
			
		}
		
		/// <summary>
		/// RC4 and RC2 get an explicit key length (RC4 either 128 or 40 bits); 3DES and AES rely on
		/// their fixed sizes. If nothing is checked, the encryptor keeps its default.
		/// </summary>
		private void SetEncryptAlgorithm(SBMessages.TElMessageEncryptor enc)
		{
			if (optAlgorithm5.Checked)
				enc.Algorithm = ALGORITHM_CNT_3DES;
			else if (optAlgorithm6.Checked)
			{
				enc.Algorithm = ALGORITHM_CNT_RC4;
				enc.BitsInKey = 128;
			}
			else if (optAlgorithm7.Checked)
			{
				enc.Algorithm = ALGORITHM_CNT_RC4;
				enc.BitsInKey = 40;
			}
			else if (optAlgorithm8.Checked)
			{
				enc.Algorithm = ALGORITHM_CNT_RC2;
				enc.BitsInKey = 128;
			}
			else if (optAlgorithm9.Checked)
				enc.Algorithm = ALGORITHM_CNT_AES128;
			else if (optAlgorithm10.Checked)
				enc.Algorithm = ALGORITHM_CNT_AES256;
		}
		
		/// <summary>
		/// optHashFunction6 has no branch here, so choosing it leaves the signer's default hash.
		/// The MAC algorithm is always HMAC-SHA1.
		/// </summary>
		private void SetSignerAlgorithm(SBMessages.TElMessageSigner signer)
		{
			if (optHashFunction1.Checked)
				signer.HashAlgorithm = ALGORITHM_DGST_MD5;
			else if (optHashFunction2.Checked)
				signer.HashAlgorithm = ALGORITHM_DGST_SHA1;
			else if (optHashFunction3.Checked)
				signer.HashAlgorithm = ALGORITHM_DGST_SHA256;
			else if (optHashFunction4.Checked)
				signer.HashAlgorithm = ALGORITHM_DGST_SHA384;
			else if (optHashFunction5.Checked)
				signer.HashAlgorithm = ALGORITHM_DGST_SHA512;
			
			signer.MacAlgorithm = ALGORITHM_MAC_HMACSHA1;
		}
		
		/// <summary>
		/// The same store supplies both the signing certificates and the recipients; the signature
		/// type follows optPublicKey.
		/// </summary>
		private void DoSigning()
		{
			var signer = new TElMessageSigner();
			
			signer.CertStorage = MemoryCertStorage;
			signer.RecipientCerts = MemoryCertStorage;
			
			SetSignerAlgorithm(signer);
			
			var buf = ReadSource();
			if (buf == null)
			{
				return;
			}
			
			this.cmdBack.Enabled = false;
			this.cmdCancel.Enabled = false;
			this.cmdDoIt.Enabled = false;
			
			this.Cursor = Cursors.WaitCursor;
			
			int size = 0;
			byte[] result = null;
			
			if (optPublicKey.Checked)
				signer.SignatureType = TSBMessageSignatureType.stPublicKey;
			else
				signer.SignatureType = TSBMessageSignatureType.stMAC;
			
			signer.Sign(buf, ref result, ref size, false);
            result = new byte[size];
			
			int res = signer.Sign(buf, ref result, ref size, false);
			if (res == 0)
			{
				WriteDestination(result, size);
				label5.Text = "The operation was completed successfully";
			}
			else
			{
				label5.Text = "Error #" + res.ToString() + " occured while signing";
			}
			panel6.Hide();
			panel7.Show();

			Cursor = Cursors.Default;
			
			cmdCancel.Text = "Finish";
			cmdCancel.Enabled = true;
		}
		
		/// <summary>
		/// Opens an .X7S envelope. The verifier output goes to an .XML file next to the input. The
		/// first and second Data elements of that XML are then Base64-decoded into two binary
		/// files, and the XML is deleted afterwards if deletetempfiles is checked.
		/// </summary>
		private void DoDecryption()
		{
			int res = 0, resultSize;
			string mesChainageXML, mesChainageSignP7S;
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			filetemp.Text = txtInputFile.Text;
			// This overrides the "+ PDF" name set by txtInputFile_TextChanged. The match is
			// case-insensitive, so "doc.x7s" and "doc.X7S" both become "doc.XML".
			txtOutputFile.Text = Strings.Replace(txtInputFile.Text, ".X7S", ".XML", 1, -1, Constants.vbTextCompare);
			mesChainageSignP7S = "";
			mesChainageXML = txtOutputFile.Text;
			
			var v = new TElMessageVerifier();
			// The verifier checks against MemoryCertStorage; certificates embedded in the file are
			// reported afterwards from v.Certificates.
			v.CertStorage = MemoryCertStorage;
			
			var bufSign = ReadSource();
			
			if (bufSign == null)
				return;
			
			this.cmdBack.Enabled = false;
			this.cmdCancel.Enabled = false;
			this.cmdDoIt.Enabled = false;
			
			this.Cursor = Cursors.WaitCursor;
			
			resultSize = 0;
			byte[] result = null;
			v.Verify(bufSign, ref result, ref resultSize);
			result = new byte[resultSize];
			res = v.Verify(bufSign, ref result, ref resultSize);
			
			if (res == 0)
			{
				WriteDestination(result, resultSize);
				
				label5.Text = "Résultat de la vérification:";
				text.Append("Vérifié avec SUCCES !\r\n\r\n");
				
				if (v.SignatureType == TSBMessageSignatureType.stMAC)
					text.Append("Signature type: MAC");
				else
					text.Append("Signature type: PUBLIC KEY");
				
				text.Append("\r\n");
				
				text.Append("Hash Algorithm: ");
				text.Append(GetAlgorithmName(v.HashAlgorithm));
				text.Append("\r\n");
				
				if (v.SignatureType == TSBMessageSignatureType.stMAC)
				{
					text.Append("MAC Algorithm: ");
					text.Append(GetAlgorithmName(v.MacAlgorithm));
					text.Append("\r\n");
				}
				
				text.Append("Certificats contenus dans le fichier:\r\n");
				
				text.Append(GetCertificatesInfo(v.Certificates));
				
				txtResult.Visible = true;
			}
			else
			{
				label5.Text = "Verification a ECHOUE #" + res.ToString();
			}
			
        
			// Extraction only runs after a successful verification, because it reads the XML just
			// written.
			if (res == 0)
			{
				byte[] b = new byte[1000];
				
				var nbRead = 0;
				XmlReader xmlReader = XmlReader.Create(txtOutputFile.Text);
				using (xmlReader)
				{
					// The replace here is case-sensitive. For "doc.XML", the name "doc.XML.pdf"
					// loses ".XML" and becomes "doc.pdf", and the next line writes "doc". A
					// lowercase ".xml" would not be stripped.
					FileStream outputStream = new FileStream(Strings.Replace(txtOutputFile.Text + ".pdf", ".XML", "", 1, -1, Constants.vbBinaryCompare), FileMode.Create, FileAccess.Write, FileShare.Write);
					FileStream outputStreamYes = new FileStream(Strings.Replace(txtOutputFile.Text, ".XML", "", 1, -1, Constants.vbBinaryCompare), FileMode.Create, FileAccess.Write, FileShare.Write);
					xmlReader.ReadToFollowing("Data");
					Console.WriteLine("\r\nReading Base64...");
					var binWriter = new BinaryWriter(outputStream);
					// Each call decodes at most 50 bytes into b and returns 0 once the element's
					// content is used up, leaving the reader past that element.
					while ((nbRead = xmlReader.ReadElementContentAsBase64(b, 0, 50)) > 0)
					{
						binWriter.Write(b, 0, nbRead);
					}

					outputStream.Close();

					// After the first loop the reader may already sit on the next Data start tag,
					// and ReadToFollowing would skip past it, so the search only runs when it is
					// not there.
					if (!xmlReader.IsStartElement("Data"))
						xmlReader.ReadToFollowing("Data");
					Console.WriteLine("\r\nReading Base64...");
					var binWriterYes = new BinaryWriter(outputStreamYes);
					while ((nbRead = xmlReader.ReadElementContentAsBase64(b, 0, 50)) > 0)
					{
						binWriterYes.Write(b, 0, nbRead);
					}
					outputStreamYes.Close();
				}
			}
			txtResult.Text = text.ToString();
			
			panel6.Hide();
			panel7.Show();
			cmdNext.Enabled = true;
			
			this.Cursor = Cursors.Default;
			
			cmdCancel.Text = "Terminer";
			cmdCancel.Enabled = true;
			
			//effacer fichiers temporaires
			if (deletetempfiles.Checked == true)
			{
				// mesChainageXML is the intermediate XML written by WriteDestination; it is
				// removed only after both binaries are extracted.
				if (My.MyProject.Computer.FileSystem.FileExists(mesChainageXML))
					My.MyProject.Computer.FileSystem.DeleteFile(mesChainageXML);
				if (My.MyProject.Computer.FileSystem.FileExists(mesChainageSignP7S))
					My.MyProject.Computer.FileSystem.DeleteFile(mesChainageSignP7S);
			}
		}
		
		/// <summary>
		/// Reverse lookup of the algorithm constants for display; unmatched identifiers give
		/// "Unknown".
		/// </summary>
		private string GetAlgorithmName(int algID)
		{
			if (algID == ALGORITHM_CNT_3DES)
				return "Triple DES";
			else if (algID == ALGORITHM_CNT_RC4)
				return "RC4";
			else if (algID == ALGORITHM_CNT_RC2)
				return "RC2";
			else if (algID == ALGORITHM_CNT_AES128)
				return "AES128";
			else if (algID == ALGORITHM_CNT_AES256)
				return "AES256";
			else if (algID == ALGORITHM_DGST_MD5)
				return "MD5";
			else if (algID == ALGORITHM_DGST_SHA1)
				return "SHA1";
			else if (algID == ALGORITHM_DGST_SHA256)
				return "SHA256";
			else if (algID == ALGORITHM_DGST_SHA384)
				return "SHA384";
			else if (algID == ALGORITHM_DGST_SHA512)
				return "SHA512";
			else if (algID == ALGORITHM_MAC_HMACSHA1)
				return "HMAC-SHA1";
			else
				return "Unknown";
		}
		
		/// <summary>
		/// Verifies a .P7S file. The input can first be Base64-decoded into a "_decoded_S" file,
		/// and the extracted content can afterwards be converted from UTF-16 to the system code
		/// page. The intermediates are deleted when deletetempfiles is checked.
		/// </summary>
		private void DoVerification()
		{
			byte[] buf;
			int res = 0;
			string mesChainageSignP7S = "", mesChainageUNICODE = "";
			var text = new System.Text.StringBuilder();
			filetemp.Text = txtInputFile.Text;
			
			// Both option boxes are three-state, and Checked is true for both the Checked and
			// Indeterminate states, so either state enables the step.
			if (base64check.Checked == true)
			{
				filetemp.Text = txtOutputFile.Text;
				// Decodes into the output path plus "_decoded_S" and points filetemp at it, so
				// ReadSource reads the decoded bytes instead of the original.
				DecodeFile(txtInputFile.Text, txtOutputFile.Text + "_decoded_S");
				text.Append("Décodé 64 avec succes !\r\n\r\n");
				filetemp.Text = txtOutputFile.Text + "_decoded_S";
				mesChainageSignP7S = txtOutputFile.Text + "_decoded_S";
			}
			
			var v = new TElMessageVerifier();
			v.CertStorage = MemoryCertStorage;
			buf = ReadSource();
			if (buf == null)
				return;
			
			cmdBack.Enabled = false;
			cmdCancel.Enabled = false;
			cmdDoIt.Enabled = false;
			
			this.Cursor = Cursors.WaitCursor;
			
			int resultSize = 0;
			byte[] result = null;
			v.Verify(buf, ref result, ref resultSize);
			result = new byte[resultSize];
			
			res = v.Verify(buf, ref result, ref resultSize);
			if (res == 0)
			{
				WriteDestination(result, resultSize);
				
				label5.Text = "Résultat de la vérification:";
				text.Append("Vérifié avec SUCCES !\r\n\r\n");
				
				if (v.SignatureType == TSBMessageSignatureType.stMAC)
					text.Append("Signature type: MAC");
				else
					text.Append("Signature type: PUBLIC KEY");
				
				text.Append("\r\n");
				
				text.Append("Hash Algorithm: ");
				text.Append(GetAlgorithmName(v.HashAlgorithm));
				text.Append("\r\n");
				
				if (v.SignatureType == TSBMessageSignatureType.stMAC)
				{
					text.Append("MAC Algorithm: ");
					text.Append(GetAlgorithmName(v.MacAlgorithm));
					text.Append("\r\n");
				}
				
				text.Append("Certificats contenus dans le fichier:\r\n");
				
				text.Append(GetCertificatesInfo(v.Certificates));
				
				txtResult.Visible = true;
			}
			else
			{
				label5.Text = "Verification a ECHOUE #" + res.ToString();
			}
			
			//data in txtOutputFile
			if (res == 0 && UNICODEcheck.Checked == true)
			{
				text.Append("\r\nConversion ASCII effectuée\r\n");
				System.IO.File.Delete(txtOutputFile.Text + "_UNICODE");
				Microsoft.VisualBasic.FileSystem.Rename(txtOutputFile.Text, txtOutputFile.Text + "_UNICODE");
				mesChainageUNICODE = txtOutputFile.Text + "_UNICODE";
				UNICODE_to_ANSI((txtOutputFile.Text + "_UNICODE"), txtOutputFile.Text);
			}
			
			txtResult.Text = text.ToString();
			
			panel6.Hide();
			panel7.Show();
			// Re-enables cmdNext after every run, success or failure.
			cmdNext.Enabled = true;
			
			this.Cursor = Cursors.Default;
			
			cmdCancel.Text = "Terminer";
			cmdCancel.Enabled = true;
			
			//effacer fichiers temporaires
			if (deletetempfiles.Checked == true)
			{
				if (My.MyProject.Computer.FileSystem.FileExists(mesChainageSignP7S))
					My.MyProject.Computer.FileSystem.DeleteFile(mesChainageSignP7S);
				if (My.MyProject.Computer.FileSystem.FileExists(mesChainageUNICODE))
					My.MyProject.Computer.FileSystem.DeleteFile(mesChainageUNICODE);
			}
		}
		
		
		//----------------------------------------------------------
		// ENCODE
		//----------------------------------------------------------
		public string Encode(string dec)
		{
			// Encoding.ASCII replaces characters outside 7-bit ASCII with '?', so non-ASCII text
			// does not round-trip through Encode and Decode.
			byte[] b = System.Text.Encoding.ASCII.GetBytes(dec);
			string enc = Convert.ToBase64String(b);
			return enc;
		}
		
		//----------------------------------------------------------
		// ENCODE BYTE
		//----------------------------------------------------------
		public string EncodeByte(byte[] bt)
		{
			string enc = Convert.ToBase64String(bt);
			return enc;
		}
		
		//----------------------------------------------------------
		// DECODE
		//----------------------------------------------------------
		public string Decode(string enc)
		{
			// Convert.FromBase64String throws FormatException on malformed input; none of these
			// helpers catch it.
			byte[] b = Convert.FromBase64String(enc);
			string dec = System.Text.Encoding.ASCII.GetString(b);
			return dec;
		}
		
		//----------------------------------------------------------
		// DECODE TO BYTE
		//----------------------------------------------------------
		public byte[] DecodeToByte(string enc)
		{
			byte[] b = Convert.FromBase64String(enc);
			return b;
		}
		
		//----------------------------------------------------------
		// DECODE FILE
		//----------------------------------------------------------
		public void DecodeFile(string srcFile, string destFile)
		{
			// Decodes the whole text of srcFile as one Base64 string and writes the bytes to
			// destFile, deleting any existing file first so FileMode.CreateNew does not fail.
			byte[] b;
			StreamReader sr = new StreamReader(srcFile);
			string toDecode = sr.ReadToEnd();
			sr.Close();
			
			b = DecodeToByte(toDecode);
			
			if (System.IO.File.Exists(destFile))
				System.IO.File.Delete(destFile);
			
			FileStream fs = new FileStream(destFile, FileMode.CreateNew);
			fs.Write(b, 0, b.Length);
			fs.Close();
		}
		
		//----------------------------------------------------------
		// ENCODE FILE
		//----------------------------------------------------------
		public void EncodeFile(string srcFile, string destfile)
		{
			// Reads the whole file in one call and writes its Base64 form as a single unbroken
			// line, replacing destfile.
			string b;
			FileStream fs = new FileStream(srcFile, FileMode.Open);
			byte[] toEncode = new byte[(int)fs.Length];
			fs.Read(toEncode, 0, (int)(fs.Length));
			fs.Close();
			b = EncodeByte(toEncode);
			
			if (System.IO.File.Exists(destfile))
				System.IO.File.Delete(destfile);
			
			StreamWriter sw = new StreamWriter(destfile, false);
			sw.Write(b);
			sw.Close();
		}
		
		//conversion UNICODE to ANSI
		public void UNICODE_to_ANSI(string file_source, string file_destination)
		{
			try
			{
				StreamWriter SW_ANSI;
				// The writer opens in append mode with the system default code page, so an
				// existing destination keeps its contents and gets the converted text plus a
				// trailing newline added.
				SW_ANSI = new StreamWriter(file_destination, true, System.Text.Encoding.Default);
				
				StreamReader SR_UNICODE;
				// Encoding.Unicode reads the source as UTF-16 little-endian.
				SR_UNICODE = new StreamReader(file_source, System.Text.Encoding.Unicode);
				string Result;
				
				Result = SR_UNICODE.ReadToEnd();
				SW_ANSI.WriteLine(Result);
				SW_ANSI.Close();
				SR_UNICODE.Close();
			}
			catch (Exception ex)
			{
				// Errors are reported in a dialog and not rethrown, so the caller carries on as if
				// the conversion succeeded.
				Interaction.MsgBox("Erreur : \r\n" + ex.ToString(), Microsoft.VisualBasic.MsgBoxStyle.Critical, "CvrtFileFormat.dll");
			}
		}
		
		/// <summary>
		/// Derives the output name whenever txtInputFile changes, including when batch code assigns
		/// it, and sets filetemp to the same name so ReadSource reads it unless a later step
		/// overrides it.
		/// </summary>
		private void txtInputFile_TextChanged(System.Object sender, System.EventArgs e)
		{
			//si le fichier source est crypté, deviner le fichier de sortie
			if (!(OperationType == OPERATION_ENVELOPPE))
			{
				// Outside envelope mode, ".P7S" is removed case-insensitively and then each "[1]"
				// to "[9]" marker is removed; for example "report[2].xml.P7S" becomes
				// "report.xml".
				txtOutputFile.Text = Strings.Replace(txtInputFile.Text, ".P7S", "", 1, -1, Constants.vbTextCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[1]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[2]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[3]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[4]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[5]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[6]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[7]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[8]", "", 1, -1, Constants.vbBinaryCompare);
				txtOutputFile.Text = Strings.Replace(txtOutputFile.Text, "[9]", "", 1, -1, Constants.vbBinaryCompare);
				filetemp.Text = txtOutputFile.Text;
			}
			else
			{
				//traitement du mode déchiffrage !
				txtOutputFile.Text = Strings.Replace(txtInputFile.Text, ".X7S", "", 1, -1, Constants.vbBinaryCompare) + "+ PDF";
				filetemp.Text = txtOutputFile.Text;
			}
			
		}
		
		
		
		/// <summary>
		/// Handles the single file in FichierSource; the dir argument is not read. Progress lines
		/// go to ListBox1.
		/// </summary>
		public void openenveloppe(string dir)
		{
			ListBox1.Items.Add("Analyse fichier:" + FichierSource);
			ListBox1.Refresh();
			bool tropLoin, base64;
			string monFichier;
			monFichier = FichierSource;
			tropLoin = false;
			base64 = false;
			// For "doc.X7S" the two checks look for "doc.XML" and "doc"; the file is skipped only
			// when both already exist.
			string mesChainageXML = Strings.Replace(monFichier, ".X7S", ".XML", 1, -1, Constants.vbTextCompare);
			string mesChainage = Strings.Replace(monFichier, ".X7S", "", 1, -1, Constants.vbTextCompare);
			// nom fichier suffit à identifier fichier déjà traité
			if (My.MyProject.Computer.FileSystem.FileExists(mesChainageXML))
				tropLoin = true;
			
			if (My.MyProject.Computer.FileSystem.FileExists(mesChainage))
				base64 = true;
			
			if (!(tropLoin && base64))
			{
				// Assigning the text fires txtInputFile_TextChanged before DoDecryption replaces
				// the output name.
				txtInputFile.Text = monFichier;
				ListBox1.Items.Add("Traitement de : " + My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Name);
				ListBox1.Refresh();
				// Lets the list box repaint before the blocking decryption, since everything runs
				// on the UI thread.
				Application.DoEvents();
				DoDecryption();
			}
			
			
			ListBox1.Items.Add("terminé");
		}
		
		
		/// <summary>
		/// Recursively verifies every .P7S file under folderPath. It shows the file count in total
		/// and the running index in compte, and logs each change of directory name.
		/// </summary>
		public void serialUnsign(string folderPath)
		{
			ListBox1.Items.Add("Analyse rép:" + My.MyProject.Computer.FileSystem.GetDirectoryInfo(folderPath).Name);
			ListBox1.Refresh();
			string nomRep;
			nomRep = folderPath;
			// GetFiles is called twice, once to count and once to iterate, so the counter and
			// total can differ if files change in between.
			total.Text = My.MyProject.Computer.FileSystem.GetFiles(folderPath, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.P7S").Count.ToString();
			bool tropLoin, base64;
			string nomRepertoireFichier, mesCHXML, mesCH;
			int c = 0;
            foreach (var monFichier in My.MyProject.Computer.FileSystem.GetFiles(folderPath, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.P7S"))
			{
				c += 1;
				compte.Text = c.ToString();
				nomRepertoireFichier = My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Directory.Name;
				// Compares bare directory names, so two folders with the same name in different
				// places do not produce a new log line. The first file compares against the full
				// folderPath.
				if (!(string.CompareOrdinal(nomRepertoireFichier, nomRep) == 0))
					ListBox1.Items.Add("Analyse répertoire : " + nomRepertoireFichier);
				tropLoin = false;
				base64 = false;
				// For "a[1].xml.P7S", mesCHXML is "a.xml.P7S" and mesCH is "a[1].xml"; the file is
				// skipped only when both exist.
				mesCHXML = Strings.Replace(monFichier, "[1]", "", 1, -1, Constants.vbBinaryCompare);
				mesCH = Strings.Replace(monFichier, ".P7S", "", 1, -1, Constants.vbTextCompare);
				if (My.MyProject.Computer.FileSystem.FileExists(mesCHXML))
					tropLoin = true;
				
				if (My.MyProject.Computer.FileSystem.FileExists(mesCH))
					base64 = true;
				
				if (!(tropLoin && base64))
				{
					// Because OperationType is not envelope here, this assignment makes
					// txtInputFile_TextChanged set the output and working names that
					// DoVerification then uses.
					txtInputFile.Text = monFichier;
					ListBox1.Items.Add("Traitement de : " + My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Name);
					ListBox1.Refresh();
					Application.DoEvents();
					DoVerification();
				}
				nomRep = My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Directory.Name;
			}
			
			ListBox1.Items.Add("terminé");
		}
		
		
		/// <summary>
		/// Same walk as serialUnsign over .X7S files, except that the output name is set explicitly
		/// to the input without ".X7S" and each file goes through DoVerification.
		/// </summary>
		public void serialUnenveloppe(string folderPath)
		{
			ListBox1.Items.Add("Analyse rép:" + My.MyProject.Computer.FileSystem.GetDirectoryInfo(folderPath).Name);
			ListBox1.Refresh();
			string nomRep;
			nomRep = folderPath;
			total.Text = My.MyProject.Computer.FileSystem.GetFiles(folderPath, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.X7S").Count.ToString();
			bool tropLoin, base64;
			string nomRepertoireFichier, mesCHXML, mesCH;
			int c = 0;
            foreach (var monFichier in My.MyProject.Computer.FileSystem.GetFiles(folderPath, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.X7S"))
			{
				c += 1;
				compte.Text = c.ToString();
				nomRepertoireFichier = My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Directory.Name;
				if (!(string.CompareOrdinal(nomRepertoireFichier, nomRep) == 0))
					ListBox1.Items.Add("Analyse répertoire : " + nomRepertoireFichier);
				tropLoin = false;
				base64 = false;
				mesCHXML = Strings.Replace(monFichier, "[1]", "", 1, -1, Constants.vbBinaryCompare);
				mesCH = Strings.Replace(monFichier, ".X7S", "", 1, -1, Constants.vbTextCompare);
				if (My.MyProject.Computer.FileSystem.FileExists(mesCHXML))
					tropLoin = true;
				
				if (My.MyProject.Computer.FileSystem.FileExists(mesCH))
					base64 = true;
				
				if (!(tropLoin && base64))
				{
					txtInputFile.Text = monFichier;
					// Set after txtInputFile so it overrides the name the TextChanged handler just
					// derived.
					txtOutputFile.Text = mesCH;
					ListBox1.Items.Add("Traitement de : " + My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Name);
					ListBox1.Refresh();
					Application.DoEvents();
					DoVerification();
				}
				nomRep = My.MyProject.Computer.FileSystem.GetFileInfo(monFichier).Directory.Name;
			}
			
			ListBox1.Items.Add("terminé");
		}
		
		private void ZenlaTix_Load(System.Object sender, System.EventArgs e)
		{
			// Element 0 is the program path, so a source file needs at least two entries.
			string[] Args = System.Environment.GetCommandLineArgs();
			//les arguments sont dans Args car la première ligne correspond au nom du programme lancé...
			if (Args.Length < 2)
			{
				//alors, il n'y a pas d'arguments : on affiche ceci.
				Interaction.MsgBox(" Argument requis ! \n CheminIN\\fichier", Microsoft.VisualBasic.MsgBoxStyle.OkOnly);
				// Without an argument the form closes before doing any work, which ends the
				// message loop started in Main.
				Close();
				return;
			}
			else
			{
				//sinon, on récupère le premier paramètre
				FichierSource = Args[1];
			}
			
			// Envelope mode is set before openenveloppe assigns txtInputFile, so the TextChanged
			// handler uses the envelope naming rule.
			OperationType = OPERATION_ENVELOPPE;
			openenveloppe(My.MyProject.Computer.FileSystem.CurrentDirectory);
			// The form closes as soon as the one file is processed.
			Close();
		}
	}
}
