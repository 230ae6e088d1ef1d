/*
 * A file's display name and the URL it is downloaded from.
 */
namespace catalog.dto
{
    public class FileItem
    {
        public string? Name { get; set; }
        public string? Url { get; set; }
    }
}
