/*
 * Drives the certificate form through its private controls, read by field name with reflection,
 * and checks what it shows and what it stores. Both parties' tables first get the Signing Only key
 * id, so the form opens on a known state. A set press with no list item selected must raise a box
 * titled Sequence Problem. After that, setting each party's signing certificate fills the other
 * party's encryption id, Use_button commits, and a fresh form must read all four ids back.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StoreCertificateID;
using Xunit;

namespace Backend.Tests
{
	public class CertificateManagerTests
	{
		static T Control<T>(Form1 form, string name)
		{
			// GetField returns null for an unknown name, so a misspelt control name fails here
			// with a NullReferenceException, not an assertion.
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static void Select(Form1 form, string commonName)
		{
			foreach (ListViewItem item in Control<ListView>(form, "listView1").Items)
				item.Selected = item.Text.StartsWith("CN=" + commonName + ",");
		}

		/// <summary>Closes each message box that the form shows, and keeps its text.</summary>
		static string PressAndAnswer(Form1 form, string button)
		{
			string shown = null;
			Timer timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				// Fires while the clicked button's modal box pumps messages; every form but the
				// test form is closed, and if several boxes appear only the last title is kept.
				foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
					if (open != form)
					{
						shown = open.Text;
						open.Close();
					}
			};
			timer.Start();
			Control<Button>(form, button).PerformClick();
			// Stopped before a second form is created, since a later tick would close that form as
			// well.
			timer.Stop();
			return shown;
		}

		[Fact]
		public void LoadedIdsAreCommittedAndShownAtTheNextStart()
		{
			Databases.StoreIds("dbManufacturerCertificates", "Signing Only", "Signing Only");
			Databases.StoreIds("dbSupplierCertificates", "Signing Only", "Signing Only");
			string manufacturer = Databases.KeyId("Manufacturer"), supplier = Databases.KeyId("Supplier");

			Form1 form = new Form1();
			form.Show();
			Assert.Contains(Control<ListView>(form, "listView1").Items.Cast<ListViewItem>(), item => item.Text.StartsWith("CN=Supplier,"));
			Assert.Equal(Databases.KeyId("Signing Only"), Control<TextBox>(form, "man_sign_id").Text);
			Assert.Equal("Sequence Problem", PressAndAnswer(form, "man_sign_set"));

			Select(form, "Manufacturer");
			Control<Button>(form, "man_sign_set").PerformClick();
			Select(form, "Supplier");
			Control<Button>(form, "sup_sign_set").PerformClick();
			// Setting the manufacturer's signing id also puts the same key id into the supplier's
			// encryption box, and the reverse holds for the supplier.
			Assert.Equal(manufacturer, Control<TextBox>(form, "sup_encrypt_id").Text);
			Assert.Equal(supplier, Control<TextBox>(form, "man_encrypt_id").Text);
			Assert.Equal("Information", PressAndAnswer(form, "Use_button"));

			Form1 next = new Form1();
			next.Show();
			Assert.Equal(manufacturer, Control<TextBox>(next, "man_sign_id").Text);
			Assert.Equal(supplier, Control<TextBox>(next, "man_encrypt_id").Text);
			Assert.Equal(supplier, Control<TextBox>(next, "sup_sign_id").Text);
			Assert.Equal(manufacturer, Control<TextBox>(next, "sup_encrypt_id").Text);
			next.Close();
		}
	}
}
