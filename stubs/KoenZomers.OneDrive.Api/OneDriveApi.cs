// Stand-in for the KoenZomers.OneDrive.Api package, on a drive folder beside the program.
using KoenZomers.OneDrive.Api.Entities;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace KoenZomers.OneDrive.Api
{
    public abstract class OneDriveApi
    {
        protected string ClientId;
        private string authorizationToken;

        public event EventHandler<OneDriveUploadProgressChangedEventArgs> UploadProgressChanged;

        public OneDriveAccessToken AccessToken { get; private set; }

        private static string Root => Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneDrive")).FullName;

        public Uri GetAuthenticationUri()
        {
            return new Uri("https://login.live.com/oauth20_authorize.srf?client_id=" + ClientId);
        }

        public Uri GetSignOutUri()
        {
            return new Uri("https://login.live.com/oauth20_logout.srf?client_id=" + ClientId);
        }

        public string GetAuthorizationTokenFromUrl(string url)
        {
            var match = Regex.Match(url, "[?&]code=([^&]+)");
            return authorizationToken = match.Success ? match.Groups[1].Value : null;
        }

        public Task<OneDriveAccessToken> GetAccessToken()
        {
            return AuthenticateUsingRefreshToken(authorizationToken);
        }

        /// <summary>
        /// Keeps the string as the refresh token with no request, whereas the library exchanges it
        /// with the token service over HTTP and can fail there.
        /// </summary>
        public Task<OneDriveAccessToken> AuthenticateUsingRefreshToken(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new ArgumentException("No token");
            }

            AccessToken = new OneDriveAccessToken { RefreshToken = refreshToken };
            return Task.FromResult(AccessToken);
        }

        public Task<OneDriveItem> GetDriveRoot()
        {
            return Task.FromResult(Item(Root));
        }

        public Task<OneDriveItemCollection> GetDriveRootChildren()
        {
            return Task.FromResult(new OneDriveItemCollection { Collection = Array.ConvertAll(Directory.GetFileSystemEntries(Root), Item) });
        }

        /// <summary>
        /// Copies to a local folder (the parent's Id used as a path, else the drive folder) in
        /// 1048576-byte chunks instead of sending to the OneDrive service.
        /// </summary>
        public Task<OneDriveItem> UploadFile(string filePath, OneDriveItem parentFolder)
        {
            var targetPath = Path.Combine(parentFolder?.Id ?? Root, Path.GetFileName(filePath));
            using (var source = File.OpenRead(filePath))
            using (var target = File.Create(targetPath))
            {
                var buffer = new byte[1048576];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    UploadProgressChanged?.Invoke(this, new OneDriveUploadProgressChangedEventArgs { ProgressPercentage = (int)(100 * source.Position / source.Length) });
                }
            }

            return Task.FromResult(Item(targetPath));
        }

        private static OneDriveItem Item(string path)
        {
            var user = new { displayName = Environment.UserName, email = Environment.UserName + "@" + Environment.MachineName };
            return new OneDriveItem { Id = path, Name = Path.GetFileName(path), Folder = Directory.Exists(path) ? new OneDriveFolderFacet() : null, OriginalJson = JsonConvert.SerializeObject(new { createdBy = new { user } }) };
        }
    }

    public class OneDriveConsumerApi : OneDriveApi
    {
        /// <summary>
        /// The secret is dropped here, unlike the library, which keeps it for token requests.
        /// </summary>
        public OneDriveConsumerApi(string clientId, string clientSecret)
        {
            ClientId = clientId;
        }
    }
}

namespace KoenZomers.OneDrive.Api.Entities
{
    public class OneDriveAccessToken
    {
        public string RefreshToken { get; set; }
    }

    public class OneDriveFolderFacet
    {
    }

    public class OneDriveItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public OneDriveFolderFacet Folder { get; set; }
        public string OriginalJson { get; set; }
    }

    public class OneDriveItemCollection
    {
        public OneDriveItem[] Collection { get; set; }
    }

    public class OneDriveUploadProgressChangedEventArgs : EventArgs
    {
        public int ProgressPercentage { get; set; }
    }
}
