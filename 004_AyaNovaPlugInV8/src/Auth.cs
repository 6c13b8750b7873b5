/*
 * Shows a modal login dialog for the v8 server, with the fields pre-filled for a local server and
 * the superuser login. OK runs util.Login on a thread-pool task and passes it AskPin so the login
 * can ask for a pin. A null error string sets DialogResult to OK, which closes the modal form. Any
 * other string is shown in a message box and the form stays open so the user can try again.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AyaNova.PlugIn.V8
{
    /// <summary>
    /// Login to the v8 server: its address, login and password (and the two-factor pin when the server asks for
    /// one). OK logs in through util.Login and closes only when the server has given a token.
    /// </summary>
    public class Auth : Form
    {
        readonly TextBox txtServer = new TextBox { Text = "http://localhost:7575", Width = 300 };
        readonly TextBox txtLogin = new TextBox { Text = "superuser", Width = 300 };
        readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true, Width = 300 };

        public Auth()
        {
            Text = "Log in to the AyaNova 8 server";
            var ok = new Button { Text = "OK" };
            // Cancel carries its own DialogResult, so it closes the dialog without a handler. OK
            // has none, so it closes only when its handler sets DialogResult.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            p.Controls.AddRange(new Control[] { new Label { Text = "Server address" }, txtServer, new Label { Text = "Login" }, txtLogin,
                new Label { Text = "Password" }, txtPassword, ok, cancel });
            Controls.Add(p);
            Size = new Size(340, 320);
            AcceptButton = ok;
            CancelButton = cancel;
            ok.Click += (s, e) =>
            {
                // Task.Run moves the login call off the click handler, and .Result waits for it,
                // so the handler returns only after util.Login has given its answer.
                string err = Task.Run(() => util.Login(txtServer.Text, txtLogin.Text, txtPassword.Text, AskPin)).Result;
                if (err == null)
                    DialogResult = DialogResult.OK;
                else
                    MessageBox.Show("Login failed: " + err);
            };
        }

        static string AskPin(string prompt)
        {
            using (var f = new Form { Text = prompt, Size = new Size(260, 120) })
            {
                var t = new TextBox { Dock = DockStyle.Top };
                var b = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                f.Controls.Add(t);
                f.Controls.Add(b);
                f.AcceptButton = b;
                // Closing the pin box without pressing OK returns null rather than empty text.
                return f.ShowDialog() == DialogResult.OK ? t.Text : null;
            }
        }
    }
}
