using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorbeLia
{
    /// <summary>
    /// The host control of a VBA editor tool window (the ProgId CreateToolWindow is given).
    /// </summary>
    [ComVisible(true)]
    [ProgId(LorbeLia._progIdControlHost)]
    public class UserControlHost : UserControl
    {
    }
}
