// PLACEHOLDER (to be replaced by its owner)
using System.Windows.Forms;

namespace Pensionsplanung.WinForms
{
    public class FrmSerialRegistration : Form
    {
    }
}
