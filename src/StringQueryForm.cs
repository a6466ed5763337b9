/*
 * Modal prompt for one string, with OK and Cancel set as the form's accept and cancel buttons, so
 * Enter and Escape close it with that dialog result.
 */
using System.Windows.Forms;

namespace ZenlaTix
{
	//Asks for one string (a password when created with true: typed masked).
	public class StringQueryForm : Form
	{
		private Label _lblDescription;
		private TextBox _txtValue;
		private Button _cmdOK;
		private Button _cmdCancel;
		
		public StringQueryForm(bool password)
		{
			InitializeComponent();
			_txtValue.UseSystemPasswordChar = password;
		}
		
		public string Description {
			get { return _lblDescription.Text; }
			set { _lblDescription.Text = value; }
		}
		
		public string TextBox {
			get { return _txtValue.Text; }
			set { _txtValue.Text = value; }
		}
		
		private void InitializeComponent()
		{
			this._lblDescription = new System.Windows.Forms.Label();
			this._txtValue = new System.Windows.Forms.TextBox();
			this._cmdOK = new System.Windows.Forms.Button();
			this._cmdCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			//lblDescription
			//
			this._lblDescription.Location = new System.Drawing.Point(8, 8);
			this._lblDescription.Name = "lblDescription";
			this._lblDescription.Size = new System.Drawing.Size(272, 16);
			this._lblDescription.TabIndex = 0;
			//
			//txtValue
			//
			this._txtValue.Location = new System.Drawing.Point(8, 32);
			this._txtValue.Name = "txtValue";
			this._txtValue.Size = new System.Drawing.Size(272, 20);
			this._txtValue.TabIndex = 1;
			//
			//cmdOK
			//
			this._cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._cmdOK.Location = new System.Drawing.Point(124, 64);
			this._cmdOK.Name = "cmdOK";
			this._cmdOK.Size = new System.Drawing.Size(75, 23);
			this._cmdOK.TabIndex = 2;
			this._cmdOK.Text = "OK";
			//
			//cmdCancel
			//
			this._cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cmdCancel.Location = new System.Drawing.Point(205, 64);
			this._cmdCancel.Name = "cmdCancel";
			this._cmdCancel.Size = new System.Drawing.Size(75, 23);
			this._cmdCancel.TabIndex = 3;
			this._cmdCancel.Text = "Cancel";
			//
			//StringQueryForm
			//
			this.AcceptButton = this._cmdOK;
			this.CancelButton = this._cmdCancel;
			this.ClientSize = new System.Drawing.Size(288, 96);
			this.Controls.Add(this._lblDescription);
			this.Controls.Add(this._txtValue);
			this.Controls.Add(this._cmdOK);
			this.Controls.Add(this._cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StringQueryForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
