/*
 * Hides the form as soon as it is shown, so Application.Run keeps the process alive without a
 * visible window.
 */
using System;
using System.Windows.Forms;

namespace TSALDIPriceUpload
{
    public partial class TSALDIPriceForm : Form
    {
        public TSALDIPriceForm()
        {
            InitializeComponent();
        }

        private void TSALDIPriceForm_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
