// PLACEHOLDER (to be replaced by its owner)
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    public class FrmSelectCulture : Form
    {
        public string SelectedCulture { get { return "de-CH"; } }
    }
}
