/*
 * Asks for a serial number and checks it with Keys.ValidKey: a valid one is written to the
 * registry as "Serial" and closes the dialog with OK, while an invalid one only brings a message
 * and leaves the dialog open for another try; Abbrechen or Escape closes it with Cancel and writes
 * nothing.
 */
using Pensionsplanung.BusinessLayer;
using System.Drawing;
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    /// <summary>
    /// Fragt nach der Seriennummer; eine gültige wird in der Registry gespeichert
    /// </summary>
    public class FrmSerialRegistration : Form
    {
        private readonly TextBox _txtSerial = new TextBox { Location = new Point(20, 40), Width = 340 };

        public FrmSerialRegistration()
        {
            Text = "Registrierung";
            ClientSize = new Size(380, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Unlike Abbrechen it has no DialogResult of its own, so a click closes the dialog
            // only when the handler sets OK after a valid key.
            Button btnOk = new Button { Text = "OK", Location = new Point(190, 80) };
            Button btnAbbrechen = new Button { Text = "Abbrechen", Location = new Point(280, 80), DialogResult = DialogResult.Cancel };
            btnOk.Click += (sender, e) =>
            {
                if (BusinessLayer.Keys.ValidKey(_txtSerial.Text))
                {
                    WriteToRegistry.SetValue("Serial", _txtSerial.Text);
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(this, "Die Seriennummer ist ungültig.", "Registrierung");
                }
            };
            AcceptButton = btnOk;
            CancelButton = btnAbbrechen;
            Controls.Add(new Label { Text = "Seriennummer:", Location = new Point(20, 15), AutoSize = true });
            Controls.Add(_txtSerial);
            Controls.Add(btnOk);
            Controls.Add(btnAbbrechen);
        }
    }
}
