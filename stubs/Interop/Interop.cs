// Stand-in for the Windows COM components the DMS code names (ADOX "Microsoft ADO Ext. for DDL and
// Security", IWshRuntimeLibrary "Windows Script Host Object Model", Shell32 "Microsoft Shell
// Controls And Automation"): type declarations for compiling only. They reach no COM object:
// creating a WshShell or Shell works, every call on them throws NotSupportedException.
using System;

namespace ADOX
{
    public interface Catalog
    {
        object Create(string connectString);
    }
}

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Arguments { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            throw new NotSupportedException("Windows Script Host is not available.");
        }
    }
}

namespace Shell32
{
    public interface FolderItems
    {
        FolderItem Item(object index);
    }

    public interface Folder
    {
        FolderItems Items();
    }

    public interface FolderItem
    {
        object GetLink { get; }
    }

    public interface ShellLinkObject
    {
        string Path { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void SetIconLocation(string path, int index);
    }

    public interface IShellLinkDual2
    {
        void Save(object file);
    }

    public class Shell
    {
        public Folder NameSpace(object dir)
        {
            throw new NotSupportedException("Shell automation is not available.");
        }
    }
}
