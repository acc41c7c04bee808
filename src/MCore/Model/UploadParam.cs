/*
 * Carries one file's path into an upload and its progress ratio back.
 */
namespace MCore.Model
{
    public class UploadParam
    {
        public string FilePath { get; set; }
        public double UploadRatio { get; set; }
    }
}
