// Stand-in for Java.IO.File (Xamarin.Android is not served): a file or folder path with java.io.File's semantics.
using System.IO;
using System.Linq;

namespace Java.IO
{
    public class File
    {
        internal File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public bool IsDirectory => Directory.Exists(Path);

        public bool Exists()
        {
            return Directory.Exists(Path) || System.IO.File.Exists(Path);
        }

        // Null when this is not a folder, as in Java.
        public File[] ListFiles()
        {
            if (!Directory.Exists(Path))
            {
                return null;
            }
            return Directory.EnumerateFileSystemEntries(Path).Select(p => new File(p)).ToArray();
        }

        // A folder is deleted only when empty; false when nothing was deleted.
        public bool Delete()
        {
            try
            {
                if (Directory.Exists(Path))
                {
                    if (Directory.EnumerateFileSystemEntries(Path).Any())
                    {
                        return false;
                    }
                    Directory.Delete(Path);
                    return true;
                }
                if (System.IO.File.Exists(Path))
                {
                    System.IO.File.Delete(Path);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return false;
        }
    }
}
