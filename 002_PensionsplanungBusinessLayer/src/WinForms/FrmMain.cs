// PLACEHOLDER (to be replaced by its owner)
using Pensionsplanung.BusinessLayer;
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    public class FrmMain : Form
    {
        public FrmMain(MainModel model) { }
    }
}
