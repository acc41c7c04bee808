/*
 * NUnit tests of OneDriveCloud, run against the OneDrive folder next to the test binaries. SetUp
 * seeds that folder with a Photos folder and a notes.txt file and writes a cached token. It then
 * signs in, so each test starts signed in. The tests cover cached-token handling, the authorize
 * URL, user info, root listing, upload and sign-out.
 */
using MCore.Model;
using NUnit.Framework;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MUploadOneDrive.Tests
{
    public class OneDriveCloudTests
    {
        private static readonly string Drive = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneDrive");
        /// <summary>
        /// File.WriteAllText does not create folders, so the Cache folder must already exist; the
        /// sign-out test expects this file to be deleted.
        /// </summary>
        private static readonly string CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Cache\ondrive.txt");
        private readonly OneDriveCloud cloud = new OneDriveCloud();

        [SetUp]
        public async Task SignIn()
        {
            Directory.CreateDirectory(Path.Combine(Drive, "Photos"));
            File.WriteAllText(Path.Combine(Drive, "notes.txt"), "");
            File.WriteAllText(CachePath, "token");
            cloud.Init("app", "");
            Assert.That(await cloud.SignIn(), Is.True);
        }

        [Test]
        public async Task SignInRefusesEmptyCachedToken()
        {
            // Replacing the seeded token with an empty one must make SignIn return false rather
            // than throw.
            File.WriteAllText(CachePath, "");
            Assert.That(await cloud.SignIn(), Is.False);
        }

        [Test]
        public void AuthorizeUrlCarriesInitAppId()
        {
            Assert.That(cloud.AuthorizeUrl(), Is.EqualTo("https://login.microsoftonline.com/common/oauth2/v2.0/authorize?client_id=app&scope=files.readwrite offline_access user.read&response_type=code&redirect_uri=https://login.microsoftonline.com/common/oauth2/nativeclient"));
        }

        [Test]
        public async Task GetCurrentUserInfoNamesLocalAccount()
        {
            var user = await cloud.GetCurrentUserInfo();
            Assert.That(user.Name, Is.EqualTo(Environment.UserName));
            Assert.That(user.Email, Is.EqualTo(user.Name + "@" + Environment.MachineName));
        }

        [Test]
        public async Task GetRootFoldersListsFoldersOnly()
        {
            // notes.txt also sits in the root, yet only Photos is expected, so plain files must be
            // left out.
            Assert.That((await cloud.GetRootFolders()).Select(f => f.Name), Is.EqualTo(new[] { "Photos" }));
        }

        [Test]
        public async Task UploadFilesLandsInUploadFolder()
        {
            // An empty name is refused; the folders are listed before Photos is chosen by name.
            Assert.That(await cloud.SetUploadFolder(""), Is.False);
            await cloud.GetRootFolders();
            Assert.That(await cloud.SetUploadFolder("Photos"), Is.True);
            var par = new UploadParam { FilePath = Path.GetTempFileName() };
            // The size is not a multiple of the 1048576-byte copy buffer, so four writes report
            // 25, 51, 76 and 100 percent, and the final ratio must still be exactly 1.
            File.WriteAllBytes(par.FilePath, new byte[4096001]);
            await cloud.UploadFiles(par, new System.Threading.CancellationTokenSource());
            Assert.That(new FileInfo(Path.Combine(Drive, "Photos", Path.GetFileName(par.FilePath))).Length, Is.EqualTo(4096001));
            Assert.That(par.UploadRatio, Is.EqualTo(1));
        }

        [Test]
        public async Task SignOutWhenUserClosesWindow()
        {
            // The Windows Forms timer ticks on this thread's message loop after its default 100
            // ms. It closes the first open form as a user closing the sign-out window would.
            var timer = new Timer { Enabled = true };
            timer.Tick += (sender, e) => Application.OpenForms[0].Close();
            Assert.That(await cloud.SignOut(), Is.True);
            Assert.That(File.Exists(CachePath), Is.False);
            // IsLogin is read from the type, so the signed-in flag is shared by all OneDriveCloud
            // instances.
            Assert.That(OneDriveCloud.IsLogin, Is.False);
        }
    }
}
