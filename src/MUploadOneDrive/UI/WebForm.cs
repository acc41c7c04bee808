/*
 * A Windows Forms window hosting a browser that runs one OneDriveApi sign-in or sign-out page.
 * OnLoad picks the page by whether the API already holds an access token. Each finished page load
 * either closes the window or waits for a URL that carries an authorization code, then fetches the
 * token. OneDriveApi must be set before the form loads.
 */
using KoenZomers.OneDrive.Api;
using System;
using System.Windows.Forms;

namespace MUploadOneDrive.UI
{
    public class WebForm : Form
    {
        private readonly WebBrowser webBrowser = new WebBrowser { Dock = DockStyle.Fill };

        public WebForm()
        {
            Controls.Add(webBrowser);
            webBrowser.DocumentCompleted += WebBrowser_DocumentCompleted;
        }

        public OneDriveApi OneDriveApi { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            webBrowser.Navigate(OneDriveApi.AccessToken == null ? OneDriveApi.GetAuthenticationUri() : OneDriveApi.GetSignOutUri());
        }

        private async void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // This is true on the sign-out path, and also on any page load that finishes after the
            // token fetch below.
            if (OneDriveApi.AccessToken != null)
            {
                Close();
            }
            else if (OneDriveApi.GetAuthorizationTokenFromUrl(e.Url.ToString()) != null)
            {
                // Setting DialogResult after the token is fetched closes a modal form with OK;
                // pages without a code leave the window open.
                await OneDriveApi.GetAccessToken();
                DialogResult = DialogResult.OK;
            }
        }
    }
}
