/*
 * Abstract contract for a cloud uploader. Its string getters supply the endpoints and identity
 * used for authorization. Its async members run the account and upload steps. The example host
 * calls Init, SignIn, GetCurrentUserInfo, GetRootFolders, SetUploadFolder, UploadFiles and SignOut
 * on OneDriveCloud in that order.
 */
using MCore.Model;
using MUploadCloudCommon.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MUploadCloudCommon.Impl
{
    public abstract class BaseUploadConfig
    {
        public abstract string APIUrl();
        public abstract string AuthorizeUrl();
        public abstract string RedirectUrl();
        public abstract string Scope();
        public abstract string SoftwareId();
        public abstract string TokenUrl();
        public abstract void Init(string appId, string appSecret);
        public abstract Task<bool> SignIn();
        public abstract Task<bool> SignOut();
        public abstract Task<UserInfo> GetCurrentUserInfo();
        public abstract Task<List<FolderInfo>> GetRootFolders();
        public abstract Task<bool> SetUploadFolder(string uploadFolder);
        /// <summary>
        /// Takes the CancellationTokenSource itself rather than a token and returns no value, so
        /// progress is read back from par.
        /// </summary>
        public abstract Task UploadFiles(UploadParam par, CancellationTokenSource cancelToken);
    }
}
