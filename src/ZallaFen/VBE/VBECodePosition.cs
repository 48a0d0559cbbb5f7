/*
 * Holds a position in VBA code: a module name with line and column numbers, each freely settable.
 */
using NetOffice.VBIDEApi.Enums;
using ZallaFen.VBE;
using NetOffice.VBIDEApi;
using NetOffice.OutlookApi;
using NetOffice.VBIDEApi.Events;
using System.Windows.Forms;

namespace ZallaFen.VBE
{
    public class VBECodePosition
    {
        public string Modulename { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }

        public VBECodePosition()
        {
        }
    }
}
