/*
 * Reads one scanned folder from an archive or from JSON and passes its path to each file it holds.
 * Archive paths have doubled backslashes collapsed, and a folder with no file tags leaves Files
 * null.
 */
namespace Mimerex.API.AM.Model.Detection.Software
{
    class DetectionFolder
    {
        public string Path { get; private set; }
        public List<DetectionFile> Files { get; private set; }

        public DetectionFolder(DetectionArchive ar)
        {
            Path = ar.ReadString().Replace("\\\\", "\\");
            while (ar.ReadObjectType() == DetectionArchive.ObjectType.File)
            {
                Files ??= [];
                Files.Add(new DetectionFile(ar, Path));
            }
        }

        public DetectionFolder(Dictionary<string, object> dict)
        {
            Path = ScanJsonHelper.GetValue<string>(dict, "Path");
            Files = ScanJsonHelper.ExtractDetectionFiles(dict, Path);
        }
    }
}
