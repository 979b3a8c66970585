/*
 * Shows a fixed-size modal dialog with a caption, wrapping text and an OK button, and returns the
 * dialog's result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Saitek.Branding.Mainstream {
    /// <summary>
    /// The editor's message box: the text and an OK button, in a dialog that waits for OK.
    /// </summary>
    public static class MessageBox {
        public static DialogResult Show(string caption, string text) {
            using (var form = new Form()) {
                var label = new Label();
                label.Text = text;
                label.AutoSize = true;
                // A height of 0 leaves the height unlimited, so the text wraps at 336 pixels.
                label.MaximumSize = new Size(336, 0);
                label.Location = new Point(12, 12);

                var button = new Button();
                button.Text = "OK";
                button.DialogResult = DialogResult.OK;
                button.Location = new Point(273, 58);

                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(360, 90);
                // Pressing Enter also triggers OK.
                form.AcceptButton = button;
                form.Controls.Add(label);
                form.Controls.Add(button);

                // ShowDialog blocks until the dialog closes and returns OK, or Cancel when it is
                // closed another way; the using block then disposes the form.
                return form.ShowDialog();
            }
        }
    }
}
