/*
 * Builds a fixed-size modal dialog with the prompt as both title and label, one text box and OK
 * and cancel buttons, then shows it and returns the pressed button and the typed text as an
 * InputBoxResult.
 */
using System.Drawing;
using System.Windows.Forms;

namespace dortarel.Model
{
    /// <summary>
    /// What InputBox.Show returns: the button pressed and the text entered (empty when cancelled).
    /// </summary>
    public class InputBoxResult
    {
        public DialogResult ReturnCode;
        public string Text;
    }

    /// <summary>
    /// Asks for one line of text. A mask character other than '\0' hides what is typed.
    /// </summary>
    public class InputBox
    {
        /// <summary>
        /// A null passwordChar leaves the box unmasked; any given value is assigned as is, and
        /// WinForms treats '\0' as no masking.
        /// </summary>
        public static InputBoxResult Show(string prompt, char? passwordChar)
        {
            // The form and its controls are disposed when Show returns, so the text box is read
            // inside this block before the result leaves it.
            using (Form form = new Form())
            {
                Label label = new Label();
                TextBox textBox = new TextBox();
                Button okButton = new Button();
                Button cancelButton = new Button();

                form.Text = prompt;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ClientSize = new Size(400, 110);

                label.Text = prompt;
                label.SetBounds(10, 10, 380, 20);
                textBox.SetBounds(10, 35, 380, 24);
                if (passwordChar.HasValue)
                    textBox.PasswordChar = passwordChar.Value;

                // Button captions go through i18n.i18n.t, so the shown text depends on that
                // lookup.
                okButton.Text = i18n.i18n.t("Tamam");
                okButton.DialogResult = DialogResult.OK;
                okButton.SetBounds(210, 70, 85, 30);
                cancelButton.Text = i18n.i18n.t("İptal");
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.SetBounds(305, 70, 85, 30);

                form.Controls.AddRange(new Control[] { label, textBox, okButton, cancelButton });
                // Enter presses OK and Escape presses cancel. Each button's DialogResult closes
                // the modal dialog with that value.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;

                InputBoxResult result = new InputBoxResult();
                result.ReturnCode = form.ShowDialog();
                // Any result other than OK gives empty text, so an empty entry confirmed with OK
                // and a cancel look alike in Text; callers must check ReturnCode to tell them
                // apart.
                result.Text = result.ReturnCode == DialogResult.OK ? textBox.Text : "";
                return result;
            }
        }
    }
}
