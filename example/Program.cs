// Example host: calls each job of the OneDrive plug-in, as the upload program does.
using MCore.Model;
using MUploadOneDrive;
using System;
using System.Linq;
using System.Threading;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// STAThread matters because OneDriveCloud opens Windows Forms windows (the sign-out test
        /// closes one), and the WebBrowser control needs a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var cloud = new OneDriveCloud();
            // args[0] is the app id, args[1] the upload folder name, and the rest are files; the
            // secret is passed empty.
            cloud.Init(args[0], "");
            if (!cloud.SignIn().Result)
            {
                Console.WriteLine("Sign-in failed");
                return;
            }

            var user = cloud.GetCurrentUserInfo().Result;
            Console.WriteLine(user.Name + " " + user.Email);
            cloud.GetRootFolders().Result.ForEach(folder => Console.WriteLine(folder.Name));
            // Folders are listed before the upload folder is chosen by name, the same order the
            // tests use.
            cloud.SetUploadFolder(args[1]).Wait();
            foreach (var file in args.Skip(2))
            {
                // A fresh UploadParam per file keeps each file's UploadRatio separate.
                var par = new UploadParam { FilePath = file };
                cloud.UploadFiles(par, new CancellationTokenSource()).Wait();
                Console.WriteLine($"{file}: {par.UploadRatio}");
            }

            Console.WriteLine("Signed out: " + cloud.SignOut().Result);
        }
    }
}
