/*
 * Connects the upload framework to OneDrive. It signs in either from a refresh token cached in a
 * file under the application's Cache folder or through an interactive web form. It then lists root
 * folders, picks an upload folder by name and uploads files into it. The API client, the last
 * folder listing, the chosen folder and the tracked uploads are static fields, so every instance
 * shares them. Calls depend on order: SignIn creates the client, GetRootFolders fills the list
 * that SetUploadFolder searches, and UploadFiles writes into the folder chosen there.
 */
using MCore.Model;
using MUploadCloudCommon.Impl;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KoenZomers.OneDrive.Api;
using MUploadCloudCommon.Model;
using MUploadOneDrive.UI;
using OneDriveItem = KoenZomers.OneDrive.Api.Entities.OneDriveItem;

namespace MUploadOneDrive
{
    public class OneDriveCloud : BaseUploadConfig
    {
        public static bool IsLogin = false;
        private static string _uploadFolder;
        private static OneDriveApi oneDriveApi; //One Drive API

        private string appId = "YOUR_ONEDRIVE_APP_ID";
        /// <summary>
        /// Uploads larger than 4096000 bytes, kept so the progress handler can find them by path
        /// and update their ratio.
        /// </summary>
        private static List<UploadParam> uploadpar = new List<UploadParam>();
        private static List<OneDriveItem> _folderInfos = new List<OneDriveItem>();
        public override string APIUrl()
        {
            return "https://graph.microsoft.com/v1.0/";
        }

        public override string AuthorizeUrl()
        {
            // Authorization-code request URL built from SoftwareId, Scope and RedirectUrl.
            return string.Format("https://login.microsoftonline.com/common/oauth2/v2.0/authorize?client_id={0}&scope={1}&response_type=code&redirect_uri={2}", SoftwareId(), Scope(), RedirectUrl());
        }

        public override string RedirectUrl()
        {
            return "https://login.microsoftonline.com/common/oauth2/nativeclient";
        }

        public override string Scope()
        {
            return "files.readwrite offline_access user.read";
        }

        public override string SoftwareId()
        {
            return appId;
        }

        public override string TokenUrl()
        {
            return "https://login.live.com/oauth20_token.srf";
        }
        private static OneDriveItem _currentFolder;
        public override async Task UploadFiles(UploadParam par, CancellationTokenSource cancelToken)
        {
            var fileToUpload = new FileInfo(par.FilePath);
            // Only files over 4096000 bytes are tracked for progress. Smaller files jump from
            // ratio 0 to 1 when the await completes.
            if (fileToUpload.Length > 4096000)
            {
                uploadpar.Add(par);
            }
            oneDriveApi.UploadProgressChanged += OneDriveApi_UploadProgressChanged;
            par.UploadRatio = 0;
            await oneDriveApi.UploadFile(par.FilePath, _currentFolder);
            par.UploadRatio = 1;
        }

        private void OneDriveApi_UploadProgressChanged(object sender, KoenZomers.OneDrive.Api.Entities.OneDriveUploadProgressChangedEventArgs e)
        {
            Console.WriteLine(sender.ToString() + " Percent:" + e.ProgressPercentage.ToString());

            // A percentage is turned into a ratio, so 45 becomes 0.45. The tracked item is found
            // by checking whether its path ends with the sender's string.
            double completeRatio = (e.ProgressPercentage / 100.0);
            var item = uploadpar.FirstOrDefault(x => x.FilePath.EndsWith(sender.ToString()));
            if (item != null)
            {
                // At 98 percent or more the item stops being tracked and its ratio is left
                // unchanged. UploadFiles sets it to 1 once the upload finishes.
                if (e.ProgressPercentage >= 98)
                {
                    uploadpar.Remove(item);
                    return;
                }
                item.UploadRatio = Math.Round(completeRatio, 2);
            }
        }

        public override async Task<bool> SignOut()
        {
            var signedOut = false;
            var wb = new WebForm();
            wb.OneDriveApi = oneDriveApi;
            wb.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            wb.ShowDialog();
            // A Cancel result from the dialog is treated as signed out. Deleting the cached token
            // makes the next SignIn take the interactive path.
            if (wb.DialogResult == System.Windows.Forms.DialogResult.Cancel)
            {
                IsLogin = false;
                signedOut = true;
                string cachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $@"Cache\ondrive.txt");
                File.Delete(cachePath);
                oneDriveApi = null;
            }

            return signedOut;
        }

        public override async Task<bool> SignIn()
        {

            try
            {
                string cachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $@"Cache\ondrive.txt");
                // This file holds the refresh token written at the end of the interactive branch.
                if (File.Exists(cachePath))
                {
                    oneDriveApi = new OneDriveConsumerApi(appId, "");
                    string token = File.ReadAllText(cachePath);
                    await oneDriveApi.AuthenticateUsingRefreshToken(token);
                }
                else
                {

                    var wb = new WebForm();
                    wb.OneDriveApi = new OneDriveConsumerApi(appId, "");
                    // Show the webform
                    wb.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    wb.ShowDialog();
                    // The form is expected to leave an authenticated client, whose refresh token
                    // is saved below.
                    oneDriveApi = wb.OneDriveApi;
                    if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache")))
                    {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache"));
                    }

                    File.WriteAllText(cachePath, oneDriveApi.AccessToken.RefreshToken);
                }

                IsLogin = true;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or a rejected token, makes SignIn return
                // false instead of throwing.
                IsLogin = false;
            }

            return IsLogin;

        }

        public override async Task<UserInfo> GetCurrentUserInfo()
        {
            var data = await oneDriveApi.GetDriveRoot();

            // User details come from the creator recorded in the drive root's raw JSON. Email is
            // read with a null check; displayName is not.
            dynamic json = JObject.Parse(data.OriginalJson);
            string displayName = json["createdBy"]["user"]["displayName"].ToString();
            string email = json["createdBy"]["user"]["email"]?.ToString();
            return new UserInfo() { Name = displayName, Email = email };
        }

        public override async Task<List<FolderInfo>> GetRootFolders()
        {
            var folders = new List<FolderInfo>();
            // Cleared so that SetUploadFolder only searches folders from the latest listing. Items
            // without a Folder facet are skipped.
            _folderInfos.Clear();
            var data = await oneDriveApi.GetDriveRootChildren();
            foreach (var item in data.Collection)
            {
                if (item.Folder != null)
                {
                    folders.Add(new FolderInfo(item.Name, item.Id));
                    _folderInfos.Add(item);
                }
            }

            return folders;
        }

        public override async Task<bool> SetUploadFolder(string uploadFolder)
        {
            if (string.IsNullOrEmpty(uploadFolder)) return await Task.FromResult(false);
            // Asking for the same name again returns true without searching again.
            if (uploadFolder == _uploadFolder) return await Task.FromResult(true);
            _uploadFolder = uploadFolder;
            // Matching is by exact name. If several folders match, the last one wins; if none
            // match, the earlier selection stays in place.
            foreach (var item in _folderInfos)
            {
                if (item.Name == uploadFolder)
                {
                    _currentFolder = item;
                }
            }

            return await Task.FromResult(true);

        }

        public override void Init(string appId, string appSecret)
        {
            // Replaces the id returned by SoftwareId and passed to the clients created in SignIn.
            this.appId = appId;
        }
    }
}
