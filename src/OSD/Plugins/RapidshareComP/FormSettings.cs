/*
 * Modal dialog for the premium account's login and password. The form stores nothing itself: the
 * caller sets Login and Password before showing it and reads them back after OK.
 */
using System;
using System.Windows.Forms;

namespace OSD.Plugins.RapidshareComP
{
    /// <summary>
    /// Login and password of the premium account.
    /// </summary>
    public class FormSettings : Form
    {
        private readonly TextBox textLogin = new TextBox();
        private readonly TextBox textPassword = new TextBox();

        public FormSettings()
        {
            Button buttonOK = new Button();
            Button buttonCancel = new Button();

            Text = "Rapidshare.com Premium - nastavení";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(260, 110);

            Controls.Add(new Label { Text = "Přihlašovací jméno:", Left = 10, Top = 13, Width = 110 });
            Controls.Add(new Label { Text = "Heslo:", Left = 10, Top = 43, Width = 110 });
            textLogin.SetBounds(125, 10, 125, 20);
            textPassword.SetBounds(125, 40, 125, 20);
            // The password is shown masked with the system password character.
            textPassword.UseSystemPasswordChar = true;

            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(94, 75, 75, 23);
            buttonCancel.Text = "Zrušit";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(175, 75, 75, 23);

            Controls.AddRange(new Control[] { textLogin, textPassword, buttonOK, buttonCancel });
            // Enter maps to OK and Escape to Cancel. Each button closes the dialog through its
            // DialogResult, without checking the fields.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        /// <summary>
        /// Reads and writes the text box directly.
        /// </summary>
        public string Login
        {
            get { return textLogin.Text; }
            set { textLogin.Text = value; }
        }

        public string Password
        {
            get { return textPassword.Text; }
            set { textPassword.Text = value; }
        }
    }
}
