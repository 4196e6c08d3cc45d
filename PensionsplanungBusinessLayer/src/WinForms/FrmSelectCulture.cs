/*
 * Lets the user pick German or French in a small fixed-size dialog; OK or Enter stores the choice
 * as a culture code in Config.Default and saves it, and the caller can read SelectedCulture after
 * the dialog has closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    /// <summary>
    /// Wahl der Sprache beim ersten Start: Deutsch (de-CH) oder Französisch (fr-CH)
    /// </summary>
    public class FrmSelectCulture : Form
    {
        /// <summary>
        /// Checked from the start, so the dialog yields de-CH unless French is picked; both buttons
        /// sit on the same form, which makes them exclude each other.
        /// </summary>
        private readonly RadioButton _rbDeutsch = new RadioButton { Text = "Deutsch", Checked = true, Location = new Point(20, 45), AutoSize = true };
        private readonly RadioButton _rbFranzoesisch = new RadioButton { Text = "Français", Location = new Point(20, 70), AutoSize = true };

        public FrmSelectCulture()
        {
            Text = "Pensionsplanung";
            ClientSize = new Size(260, 145);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Its DialogResult closes a modal dialog with OK only after the Click handler below
            // has run, so the culture is saved first.
            Button btnOk = new Button { Text = "OK", Location = new Point(160, 105), DialogResult = DialogResult.OK };
            btnOk.Click += (sender, e) =>
            {
                // Die Wahl gilt auch für die nächsten Starts
                Config.Default.CurrentCulture = SelectedCulture;
                Config.Default.Save();
            };
            AcceptButton = btnOk;
            Controls.Add(new Label { Text = "Sprache / Langue", Location = new Point(20, 15), AutoSize = true });
            Controls.Add(_rbDeutsch);
            Controls.Add(_rbFranzoesisch);
            Controls.Add(btnOk);
        }

        public string SelectedCulture
        {
            get { return _rbFranzoesisch.Checked ? "fr-CH" : "de-CH"; }
        }
    }
}
