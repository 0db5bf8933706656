// Stand-in for Adobe Reader's ActiveX viewer control (AxAcroPDFLib.AxAcroPDF): it shows which file
// is loaded; it does not render (see README).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Label, ISupportInitialize
    {
        public AxAcroPDF()
        {
            TextAlign = ContentAlignment.MiddleCenter;
            BackColor = Color.White;
        }

        public AxHost.State OcxState { get; set; }

        public bool LoadFile(string fileName)
        {
            Text = fileName;
            return true;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
