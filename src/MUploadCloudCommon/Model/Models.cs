/*
 * Plain result types: user info with settable name and email, and folder info fixed at
 * construction.
 */
namespace MUploadCloudCommon.Model
{
    public class UserInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class FolderInfo
    {
        public FolderInfo(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }
        public string Id { get; }
    }
}
