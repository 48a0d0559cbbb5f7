// Stand-in for ScintillaNET's Scintilla code editor control: a multi-line, fixed-width text box.
// No type named Document here: AddInHelpers.cs means the Word document by that name.
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox
    {
        public Scintilla()
        {
            Multiline = true;
            WordWrap = false;
            AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 10f);
        }
    }
}
