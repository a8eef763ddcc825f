using System.Windows.Forms;

namespace KTCommon.Controls
{
    /// <summary>
    /// The barcode editor panel; the screens only place it.
    /// </summary>
    public class BarcodesControl : UserControl
    {
    }
}
