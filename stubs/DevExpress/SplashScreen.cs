// Stand-in for DevExpress XtraSplashScreen: a small topmost non-modal wait form with a message.
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    public static class SplashScreenManager
    {
        static Form _form;

        public static void ShowDefaultWaitForm(Form parentForm, bool fadeIn, bool fadeOut, string caption, string description)
        {
            CloseForm(false);
            _form = new Form
            {
                Text = caption ?? "Please wait", FormBorderStyle = FormBorderStyle.FixedToolWindow, ControlBox = false,
                TopMost = true, ShowInTaskbar = false, Width = 260, Height = 80, StartPosition = FormStartPosition.CenterScreen
            };
            _form.Controls.Add(new Label { Text = description, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
            if (parentForm != null && parentForm.Visible) _form.Show(parentForm); else _form.Show();
            _form.Refresh();
        }

        /// <summary>
        /// Ignores the flag: with no form open it returns, where DevExpress throws if the flag is
        /// true.
        /// </summary>
        public static void CloseForm(bool throwExceptionIfAlreadyClosed)
        {
            if (_form == null) return;
            _form.Close();
            _form.Dispose();
            _form = null;
        }
    }
}
