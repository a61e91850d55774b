/*
 * Edits a copy of a text box's text in a modal keyboard dialog. registerForAll walks a control
 * tree and hooks DoubleClick on each TextBoxBase. The handler opens a keyboard seeded with that
 * box's text and writes the edited text back only on OK, so Cancel or Escape leaves the box
 * unchanged. Each key appends its character to the dialog's own text box, and Sil removes the last
 * character.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dortarel.Gui
{
    /// <summary>
    /// On-screen keyboard for touch screens: a double click on a text box of a registered form
    /// opens the keyboard for it.
    /// </summary>
    public class OnScreenKeyBoard : Form
    {
        /// <summary>
        /// One key per character, in this order, wrapped by the flow panel; the space key is added
        /// after them.
        /// </summary>
        private const string KEYS = "1234567890QWERTYUIOPĞÜASDFGHJKLŞİZXCVBNMÖÇ.,@-";

        private TextBox editText;

        public OnScreenKeyBoard(string text)
        {
            FlowLayoutPanel keyPanel = new FlowLayoutPanel();
            keyPanel.SetBounds(10, 45, 660, 250);
            foreach (char c in KEYS)
                keyPanel.Controls.Add(createKey(c.ToString(), c.ToString()));
            keyPanel.Controls.Add(createKey(" ", "Boşluk"));

            editText = new TextBox();
            editText.SetBounds(10, 10, 660, 24);
            editText.Text = text;

            Button deleteButton = new Button();
            deleteButton.Text = "Sil";
            deleteButton.SetBounds(400, 305, 80, 40);
            deleteButton.Click += (s, e) =>
            {
                // The length check keeps Substring from throwing when the text is already empty.
                if (editText.Text.Length > 0)
                    editText.Text = editText.Text.Substring(0, editText.Text.Length - 1);
            };
            Button okButton = new Button();
            okButton.Text = "Tamam";
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(490, 305, 85, 40);
            Button cancelButton = new Button();
            cancelButton.Text = "İptal";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(585, 305, 85, 40);

            Controls.AddRange(new Control[] { editText, keyPanel, deleteButton, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Text = "Klavye";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(680, 355);
        }

        private Button createKey(string key, string caption)
        {
            Button b = new Button();
            b.Text = caption;
            // Width follows the caption: one character gives 55 pixels, while "Boşluk" (6
            // characters) gives 120. Every key is 45 high.
            b.Size = new Size(caption.Length > 1 ? 120 : 55, 45);
            // The key string is appended, not the caption, so the "Boşluk" key types a single
            // space. AppendText always adds at the end, wherever the caret is.
            b.Click += (s, e) => editText.AppendText(key);
            return b;
        }

        /// <summary>
        /// Registers the keyboard for every text box under the control, at any depth.
        /// </summary>
        public static void registerForAll(Control parent)
        {
            // Every call adds the handler again, so a tree registered twice opens the keyboard
            // twice per double click.
            foreach (Control c in parent.Controls)
            {
                if (c is TextBoxBase)
                    c.DoubleClick += textBox_DoubleClick;
                registerForAll(c);
            }
        }

        private static void textBox_DoubleClick(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            // The edited text is read before the using block disposes the dialog.
            using (OnScreenKeyBoard keyboard = new OnScreenKeyBoard(c.Text))
            {
                if (keyboard.ShowDialog() == DialogResult.OK)
                    c.Text = keyboard.editText.Text;
            }
        }
    }
}
