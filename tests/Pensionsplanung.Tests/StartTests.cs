/*
 * Drives two start-up dialogs inside the test process: the serial registration form against the
 * real registry key, and the culture selection form. Each registration test starts from the
 * installer's state, with the key present but no Serial value. The "Registry" collection keeps
 * these tests from running alongside the helper tests that use the same key. A wrong serial brings
 * up a modal message box, so a timer closes it and lets the button click return.
 */
using Microsoft.Win32;
using Pensionsplanung.BusinessLayer;
using Pensionsplanung.WinForms;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Pensionsplanung.Tests
{
    [Collection("Registry")]
    public class SerialRegistrationTests
    {
        /// <summary>
        /// xUnit runs the constructor before each test; DeleteValue with false passes silently when
        /// no Serial exists.
        /// </summary>
        public SerialRegistrationTests()
        {
            // Was der Installer anlegt: der Schlüssel, noch ohne Seriennummer
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RensaRo"))
            {
                key.DeleteValue("Serial", false);
            }
        }

        private static Form ShowWithSerial(string serial)
        {
            FrmSerialRegistration frm = new FrmSerialRegistration();
            frm.Show();
            // The form is shown first so its controls exist; it must hold exactly one TextBox, or
            // Single throws.
            frm.Controls.OfType<TextBox>().Single().Text = serial;
            return frm;
        }

        [Fact]
        public void WrongSerialIsRefusedAndTheDialogStays()
        {
            Form frm = ShowWithSerial("WRONG-SERIAL");
            // Die MessageBox läuft modal auf diesem Thread; der Timer schliesst sie
            string caption = null;
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // Any open form other than the dialog is taken as the message box; its caption is
                // recorded before it is closed.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != frm);
                if (box != null)
                {
                    caption = box.Text;
                    box.Close();
                }
            };
            timer.Start();
            ((Button)frm.AcceptButton).PerformClick();
            // PerformClick returns only after the box has been closed, so the timer can be
            // disposed here.
            timer.Dispose();

            Assert.Equal("Registrierung", caption);
            Assert.NotEqual(DialogResult.OK, frm.DialogResult);
            Assert.True(frm.Visible);
            // The refused serial was not stored, so the value still reads as empty.
            Assert.Equal("", WriteToRegistry.GetValue("Serial"));
            frm.Dispose();
        }

        [Fact]
        public void ValidSerialIsStoredAndTheDialogEndsWithOk()
        {
            Form frm = ShowWithSerial("LICENSE-KEY-PLACEHOLDER-1");
            ((Button)frm.AcceptButton).PerformClick();

            // A valid serial ends the dialog with OK and is written to the key.
            Assert.Equal(DialogResult.OK, frm.DialogResult);
            Assert.Equal("LICENSE-KEY-PLACEHOLDER-1", WriteToRegistry.GetValue("Serial"));
            frm.Dispose();
        }
    }

    public class SelectCultureTests
    {
        [Fact]
        public void SelectedCultureIsGermanOrFrenchNeverEmpty()
        {
            using (FrmSelectCulture frm = new FrmSelectCulture())
            {
                // German is preselected; checking the French radio button switches the result to
                // fr-CH.
                Assert.Equal("de-CH", frm.SelectedCulture);
                frm.Controls.OfType<RadioButton>().Single(r => r.Text == "Français").Checked = true;
                Assert.Equal("fr-CH", frm.SelectedCulture);
            }
        }
    }
}
