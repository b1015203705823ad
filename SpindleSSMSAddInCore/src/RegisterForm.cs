using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace SpindleSSMSAddInCore
{
    /// <summary>
    /// "Register Spindle": sends the registration data to the licence server of the settings; only
    /// its acceptance (HTTP 200) registers the add-in.
    /// </summary>
    public class RegisterForm : Form
    {
        internal readonly TextBox nameBox = new TextBox { Dock = DockStyle.Top };
        internal readonly TextBox emailBox = new TextBox { Dock = DockStyle.Top };
        internal readonly TextBox keyBox = new TextBox { Dock = DockStyle.Top };
        internal readonly Label status = new Label { Dock = DockStyle.Fill };

        public RegisterForm()
        {
            Text = "Register Spindle";
            var register = new Button { Text = "Register", Dock = DockStyle.Bottom };
            register.Click += (sender, e) => Register();
            Controls.Add(status);
            Controls.Add(keyBox);
            Controls.Add(new Label { Text = "Registration key:", Dock = DockStyle.Top });
            Controls.Add(emailBox);
            Controls.Add(new Label { Text = "E-mail:", Dock = DockStyle.Top });
            Controls.Add(nameBox);
            Controls.Add(new Label { Text = "Name:", Dock = DockStyle.Top });
            Controls.Add(register);
        }

        internal bool Register()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.UploadValues(AddinSettings.Instance.LicenseServer, new NameValueCollection
                    {
                        { "name", nameBox.Text },
                        { "email", emailBox.Text },
                        { "key", keyBox.Text }
                    });
                }
                AddinSettings.Instance.IsRegistered = true;
                AddinSettings.Instance.Save();
                status.Text = "Spindle is registered.";
                return true;
            }
            catch (Exception ex)
            {
                string answer = ex.Message;
                WebResponse response = ex is WebException ? ((WebException)ex).Response : null;
                if (response != null)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        answer = reader.ReadToEnd();
                    }
                }
                status.Text = "Registration failed: " + answer;
                return false;
            }
        }
    }
}
