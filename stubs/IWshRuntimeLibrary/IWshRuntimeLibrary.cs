// Stand-in for IWshRuntimeLibrary, the COM interop of the Windows Script Host, which these machines
// lack. Only the members the project calls. A shortcut is a plain text file of its own format:
// "TargetPath=..." and "IconLocation=..." lines.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { set; }
        string FullName { get; }
        void Save();
    }

    internal class WshShortcut : IWshShortcut
    {
        private string iconLocation = "";

        public WshShortcut(string path)
        {
            FullName = Path.GetFullPath(path);
            TargetPath = "";
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("TargetPath=")) TargetPath = line.Substring("TargetPath=".Length);
                    if (line.StartsWith("IconLocation=")) iconLocation = line.Substring("IconLocation=".Length);
                }
            }
        }

        public string TargetPath { get; set; }
        public string IconLocation { set { iconLocation = value; } }
        public string FullName { get; private set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[] { "TargetPath=" + TargetPath, "IconLocation=" + iconLocation });
        }
    }
}
