// Stand-in for the VMS SDK login dialog (not the real SDK): the server address and a Log in
// button. Closing the dialog tells the callback whether a login succeeded.
using System;
using System.Windows.Forms;

namespace VideoOS.Platform.SDK.UI.LoginDialog
{
    public class DialogLoginForm : Form
    {
        private readonly TextBox _address = new TextBox { Dock = DockStyle.Top };
        private readonly Label _message = new Label { Dock = DockStyle.Fill };
        private bool _connected;

        public DialogLoginForm(Action<bool> setLoginResult)
        {
            Text = "Log in";
            _address.Text = (Environment.ServerUri ?? new Uri("http://localhost")).ToString();
            Button login = new Button { Text = "Log in", Dock = DockStyle.Bottom };
            login.Click += (sender, e) =>
            {
                try
                {
                    Environment.Login(new Uri(_address.Text), false);
                    _connected = true;
                    Close();
                }
                catch (Exception exp)
                {
                    _message.Text = exp.Message;
                }
            };
            Controls.Add(_message);
            Controls.Add(_address);
            Controls.Add(login);
            AcceptButton = login;
            FormClosed += (sender, e) => setLoginResult(_connected);
        }
    }
}
