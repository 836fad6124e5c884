/*
 * A fixed-size dialog with a caption label, one text box and OK and Cancel buttons. The caller
 * sets the caption with setsubject and the starting text with setTextBox, shows the form, then
 * reads the typed text back through MSG.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    // Asks for one line of text (the new name of a file on the controller).
    public class InputBox : Form
    {
        private Label subject = new Label { Location = new Point(12, 12), Size = new Size(260, 20) };
        private TextBox box = new TextBox { Location = new Point(12, 36), Size = new Size(260, 24) };

        public InputBox()
        {
            // Each button's DialogResult becomes the form's result and closes a form shown with
            // ShowDialog, so neither button needs a click handler.
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(116, 70) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(197, 70) };
            ClientSize = new Size(284, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { subject, box, ok, cancel });
        }

        /// <summary>
        /// Meant to be read after the dialog closes, while the text box still holds what was typed.
        /// </summary>
        public string MSG { get { return box.Text; } }

        public void setsubject(string text) { subject.Text = text; }

        public void setTextBox(string text) { box.Text = text; }
    }
}
