/*
 * Shows a caption and a message in a small fixed, centered window with no control box. It
 * overrides the designer's borderless style and keeps the wait cursor the designer sets.
 */
using System.Windows.Forms;

namespace CompanyMngCommon
{
    public partial class FormWait : Form
    {
        public FormWait(string sCaption, string sText)
        {
            InitializeComponent();
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;

            this.lbCaption.Text = sCaption;
            this.lbText.Text = sText;
        }
    }
}
