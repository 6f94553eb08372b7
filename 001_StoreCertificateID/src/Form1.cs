/*
 * Windows Forms tool that lists the certificates in the local machine "My" store, turns a chosen
 * certificate's key identifier into Base64 text, and reads and writes such IDs in four SQL Server
 * tables across two databases. The constructor opens the store, and OnLoad then fills the list and
 * loads the four text boxes from the databases. The two Load buttons copy a selected certificate's
 * ID into a signing box and, crosswise, into the other party's encryption box. Commit writes all
 * four boxes back and exits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Web.Services.Security.X509;
using System.Data.SqlClient;
namespace StoreCertificateID
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Opened read-only in the constructor and shared by OnLoad and the three click handlers
		/// that look certificates up by subject name.
		/// </summary>
		X509CertificateStore store;
		private System.Windows.Forms.Button Use_button;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button Exit_button;
		private System.Windows.Forms.TextBox man_sign_id;
		private System.Windows.Forms.TextBox man_encrypt_id;
		private System.Windows.Forms.TextBox sup_sign_id;
		private System.Windows.Forms.TextBox sup_encrypt_id;
		private System.Windows.Forms.Button man_sign_set;
		private System.Windows.Forms.Button sup_sign_set;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button verify_certificate;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Form1()
		{
			InitializeComponent();
			// Must be opened here, before OnLoad runs, because OnLoad checks the store handle.
			store = X509CertificateStore.LocalMachineStore("My");
			store.OpenRead();
		}
		protected override void OnLoad( System.EventArgs e)
		{
			base.OnLoad (e);
			if(store == null)
				throw new System.Exception("No Certificate store to open");

			if(store.Handle == System.IntPtr.Zero)
				throw new System.Exception("Certificate Store not open for reading");

			// Each item's text is the certificate's GetName value, and the handlers later pass
			// that text to FindCertificateBySubjectName, so the list text is the lookup key.
			X509CertificateCollection certs = store.Certificates;
	
			foreach (X509Certificate cert in certs)
			{
				ListViewItem lvi = new System.Windows.Forms.ListViewItem(cert.GetName());
				listView1.Items.Add(lvi);
			}
			// Throws if any of the four tables has no row, so the form fails to load rather than
			// showing partial IDs.
			Load_TextBoxes();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.Use_button = new System.Windows.Forms.Button();
			this.Exit_button = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.man_sign_id = new System.Windows.Forms.TextBox();
			this.man_encrypt_id = new System.Windows.Forms.TextBox();
			this.sup_sign_id = new System.Windows.Forms.TextBox();
			this.sup_encrypt_id = new System.Windows.Forms.TextBox();
			this.man_sign_set = new System.Windows.Forms.Button();
			this.sup_sign_set = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.verify_certificate = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// Use_button
			// 
			this.Use_button.Location = new System.Drawing.Point(208, 176);
			this.Use_button.Name = "Use_button";
			this.Use_button.Size = new System.Drawing.Size(128, 24);
			this.Use_button.TabIndex = 0;
			this.Use_button.Text = "Commit CertificateIDs";
			this.Use_button.Click += new System.EventHandler(this.Use_button_Click);
			// 
			// Exit_button
			// 
			this.Exit_button.Location = new System.Drawing.Point(272, 448);
			this.Exit_button.Name = "Exit_button";
			this.Exit_button.Size = new System.Drawing.Size(72, 23);
			this.Exit_button.TabIndex = 1;
			this.Exit_button.Text = "Exit";
			this.Exit_button.Click += new System.EventHandler(this.Exit_button_Click);
			// 
			// listView1
			// 
			this.listView1.Alignment = System.Windows.Forms.ListViewAlignment.Left;
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HideSelection = false;
			this.listView1.LabelWrap = false;
			this.listView1.Location = new System.Drawing.Point(24, 248);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.listView1.Size = new System.Drawing.Size(320, 136);
			this.listView1.TabIndex = 2;
			this.listView1.View = System.Windows.Forms.View.List;
			// 
			// man_sign_id
			// 
			this.man_sign_id.Location = new System.Drawing.Point(152, 24);
			this.man_sign_id.Name = "man_sign_id";
			this.man_sign_id.Size = new System.Drawing.Size(192, 20);
			this.man_sign_id.TabIndex = 4;
			this.man_sign_id.Text = "";
			// 
			// man_encrypt_id
			// 
			this.man_encrypt_id.Enabled = false;
			this.man_encrypt_id.Location = new System.Drawing.Point(152, 48);
			this.man_encrypt_id.Name = "man_encrypt_id";
			this.man_encrypt_id.Size = new System.Drawing.Size(192, 20);
			this.man_encrypt_id.TabIndex = 5;
			this.man_encrypt_id.Text = "";
			// 
			// sup_sign_id
			// 
			this.sup_sign_id.Location = new System.Drawing.Point(152, 128);
			this.sup_sign_id.Name = "sup_sign_id";
			this.sup_sign_id.Size = new System.Drawing.Size(192, 20);
			this.sup_sign_id.TabIndex = 6;
			this.sup_sign_id.Text = "";
			// 
			// sup_encrypt_id
			// 
			this.sup_encrypt_id.Enabled = false;
			this.sup_encrypt_id.Location = new System.Drawing.Point(152, 152);
			this.sup_encrypt_id.Name = "sup_encrypt_id";
			this.sup_encrypt_id.Size = new System.Drawing.Size(192, 20);
			this.sup_encrypt_id.TabIndex = 7;
			this.sup_encrypt_id.Text = "";
			// 
			// man_sign_set
			// 
			this.man_sign_set.Location = new System.Drawing.Point(280, 64);
			this.man_sign_set.Name = "man_sign_set";
			this.man_sign_set.Size = new System.Drawing.Size(56, 23);
			this.man_sign_set.TabIndex = 8;
			this.man_sign_set.Text = "Load";
			this.man_sign_set.Click += new System.EventHandler(this.man_sign_set_Click);
			// 
			// sup_sign_set
			// 
			this.sup_sign_set.Location = new System.Drawing.Point(280, 64);
			this.sup_sign_set.Name = "sup_sign_set";
			this.sup_sign_set.Size = new System.Drawing.Size(56, 23);
			this.sup_sign_set.TabIndex = 10;
			this.sup_sign_set.Text = "Load";
			this.sup_sign_set.Click += new System.EventHandler(this.sup_sign_set_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(128, 16);
			this.label2.TabIndex = 12;
			this.label2.Text = "Signature CertificateID:";
			this.label2.Click += new System.EventHandler(this.label2_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(7, 40);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(136, 16);
			this.label5.TabIndex = 15;
			this.label5.Text = "Encryption CertificateID:";
			// 
			// verify_certificate
			// 
			this.verify_certificate.Location = new System.Drawing.Point(96, 176);
			this.verify_certificate.Name = "verify_certificate";
			this.verify_certificate.Size = new System.Drawing.Size(104, 24);
			this.verify_certificate.TabIndex = 16;
			this.verify_certificate.Text = "View Properties";
			this.verify_certificate.Click += new System.EventHandler(this.verify_certificate_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.man_sign_set);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(344, 96);
			this.groupBox1.TabIndex = 17;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Manufacturer";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.sup_sign_set);
			this.groupBox2.Controls.Add(this.label1);
			this.groupBox2.Location = new System.Drawing.Point(8, 112);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(344, 96);
			this.groupBox2.TabIndex = 18;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Supplier";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 9;
			this.label1.Text = "Signature CertificateID:";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.verify_certificate);
			this.groupBox3.Controls.Add(this.Use_button);
			this.groupBox3.Location = new System.Drawing.Point(8, 224);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(344, 216);
			this.groupBox3.TabIndex = 19;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Certificates in LocalMachine store";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(136, 16);
			this.label3.TabIndex = 16;
			this.label3.Text = "Encryption CertificateID:";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 477);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.sup_encrypt_id);
			this.Controls.Add(this.sup_sign_id);
			this.Controls.Add(this.man_encrypt_id);
			this.Controls.Add(this.man_sign_id);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.Exit_button);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox3);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "Form1";
			this.Text = "Certificate Manager";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void Exit_button_Click(object sender, System.EventArgs e)
		{

			Application.Exit();
		}

		/// <summary>
		/// If any write throws, the confirmation and the exit are skipped.
		/// </summary>
		private void Use_button_Click(object sender, System.EventArgs e)
		{
			Store_TextBoxes();
			MessageBox.Show("Certificate IDs have been committed.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			Application.Exit();
		}

		/// <summary>
		/// The manufacturer's signing certificate also fills the supplier encryption box, which is
		/// disabled, so this is the only way it changes. For example, key identifier bytes {1, 2,
		/// 3} become "AQID" in both boxes.
		/// </summary>
		private void man_sign_set_Click(object sender, System.EventArgs e)
		{

			if(listView1.SelectedItems.Count != 1)
				MessageBox.Show("You must select a certificate first.","Sequence Problem", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else{
				X509Certificate x509 = null;
				X509CertificateCollection found = store.FindCertificateBySubjectName(listView1.SelectedItems[0].Text);
				// When several certificates match the subject name, the first one is used.
				if(found != null && found.Count >=1)
					x509 = found[0];
				else
					throw new System.ApplicationException("Problem with FindCertificateBySubjectName() not returning a certificate");
				byte[] ident = x509.GetKeyIdentifier();
				string id = System.Convert.ToBase64String(ident);
				man_sign_id.Text = id;
				sup_encrypt_id.Text = id;

			}
		}
		/// <summary>
		/// Mirror of man_sign_set_Click: the supplier's signing ID also becomes the manufacturer's
		/// encryption ID.
		/// </summary>
		private void sup_sign_set_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count != 1)
				MessageBox.Show("You must select a certificate first.","Sequence Problem", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else{
				X509Certificate x509 = null;
				X509CertificateCollection found = store.FindCertificateBySubjectName(listView1.SelectedItems[0].Text);
				if(found != null && found.Count >=1)
					x509 = found[0];
				else
					throw new System.ApplicationException("Problem with FindCertificateBySubjectName() not returning a certificate");
				byte[] ident = x509.GetKeyIdentifier();
				string id = System.Convert.ToBase64String(ident);
				sup_sign_id.Text = id;
				man_encrypt_id.Text = id;
			}
		}
		/// <summary>
		/// Always targets the local server and authenticates with the current Windows account.
		/// </summary>
		private string get_ConnectionString(string database_name){
			string hostname = "localhost";
			string constr= string.Format("Initial Catalog={0};Data Source={1};Integrated Security=SSPI;", // For integrated security
				database_name,
				hostname); 
			return(constr);
		}
		/// <summary>
		/// Returns the certificateID column of the first row read. An empty table raises an
		/// ApplicationException, which the catch block wraps again as a "Database Read" error with
		/// the first exception as inner.
		/// </summary>
		private string get_id_value(string database_name, string table_name){

			SqlConnection conn = new SqlConnection( get_ConnectionString(database_name) );
			string sql = string.Format("select certificateID From {0}",table_name);
			SqlCommand my_command = new SqlCommand( sql, conn );
			string ret;
			try{
				conn.Open();
				SqlDataReader reader = my_command.ExecuteReader();
				// Only the first row is read; any further rows are ignored.
				if(reader.Read())
				{
					ret= reader.GetString(0);
				}
				else
					throw new System.ApplicationException(string.Format("Lookup_channel no entry for table {0} in datbase {1} ",table_name,database_name));
				reader.Close(); // Have to close the reader - Close the connection!
			}
			catch (System.Exception e) {
				throw new System.ApplicationException(string.Format("Error doing a Database Read Detail is {0}",e.Message),e);
			}
			finally
			{
				conn.Close();
			}
			return(ret);			
		}
		/// <summary>
		/// The update has no WHERE clause, so it sets certificateID on every row of the table. On
		/// an empty table it changes nothing, and the unchecked row count means no error is raised.
		/// </summary>
		private void set_id_value(string database_name, string table_name, string newvalue){

			SqlConnection conn = new SqlConnection( get_ConnectionString(database_name) );
			string sql = string.Format("update {0} set certificateID = @certificateID",table_name);
			SqlCommand my_command = new SqlCommand( sql, conn );
			// The value is bound as a parameter, while the table name is placed into the SQL text
			// by string.Format.
			my_command.Parameters.Add(new SqlParameter("@certificateID", newvalue));
			try{
				conn.Open();
				my_command.ExecuteNonQuery();
				}
			catch (System.Exception e){
				throw new System.ApplicationException(string.Format("Error doing a Database Write Detail is {0}",e.Message),e);
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// Reads run in this order, and the first failure stops the rest, leaving the remaining
		/// boxes unchanged.
		/// </summary>
		private void Load_TextBoxes(){
			man_encrypt_id.Text = get_id_value("dbManufacturerCertificates","encrypt_id"); 
			man_sign_id.Text = get_id_value("dbManufacturerCertificates","signing_id");
			sup_encrypt_id.Text = get_id_value("dbSupplierCertificates","encrypt_id"); 
			sup_sign_id.Text = get_id_value("dbSupplierCertificates","signing_id");
		}
		/// <summary>
		/// Each write opens its own connection with no shared transaction, so a failure part-way
		/// leaves the earlier tables already updated.
		/// </summary>
		private void Store_TextBoxes(){
			set_id_value("dbManufacturerCertificates","encrypt_id",man_encrypt_id.Text); 
			set_id_value("dbManufacturerCertificates","signing_id",man_sign_id.Text);
			set_id_value("dbSupplierCertificates","encrypt_id",sup_encrypt_id.Text); 
			set_id_value("dbSupplierCertificates","signing_id",sup_sign_id.Text);
		}
		/// <summary>
		/// Shows the selected certificate's Base64 ID and its SupportsDataEncryption and
		/// SupportsDigitalSignature flags, without changing any text box or table.
		/// </summary>
		private void verify_certificate_Click(object sender, System.EventArgs e)
		{
			if(listView1.SelectedItems.Count != 1)
				MessageBox.Show("You must select a certificate or press Exit to quit");
			else{
				X509Certificate x509 = null;
				X509CertificateCollection found = store.FindCertificateBySubjectName(listView1.SelectedItems[0].Text);
				if(found != null && found.Count >=1)
					x509 = found[0];
				else
					throw new System.ApplicationException("Problem with FindCertificateBySubjectName() not returning a certificate");
				byte[] ident = x509.GetKeyIdentifier();
				string id = System.Convert.ToBase64String(ident);

				string msg = string.Format("Certificate ID {0} " + "\n "  +
					"SupportsDataEncryption {1} " + "\n "  + 
					"SupportsDigitalSignature {2}" , id, 
					x509.SupportsDataEncryption, 
					x509.SupportsDigitalSignature);

				MessageBox.Show(msg);
			}
		}

		private void label2_Click(object sender, System.EventArgs e)
		{
		
		}


	}
}
