// Stand-in for DevExpress WinForms (XtraForm with its skin and appearance): a plain Form that
// keeps the skin name and applies the appearance font when Options.UseFont is set.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public string SkinName { get; private set; } = "";

        public void SetSkinStyle(string skinName)
        {
            SkinName = skinName ?? "";
        }
    }
}

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
    }

    public class AppearanceObject
    {
        public Font Font { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
    }
}

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public AppearanceObject Appearance { get; } = new AppearanceObject();

        protected override void OnLoad(System.EventArgs e)
        {
            if (Appearance.Options.UseFont && Appearance.Font != null)
            {
                Font = Appearance.Font;
            }
            base.OnLoad(e);
        }
    }
}
