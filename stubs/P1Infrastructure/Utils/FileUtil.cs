// Replaces part of the missing P1Infrastructure.Utils library: the folder helpers the program calls.
using System.IO;
namespace P1Infrastructure.Utils;

public static class FileUtil
{
    public static void CreateDirectoryIfNeeded(string path)
    {
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
    }

    /// <summary>Deletes a folder with its content; a folder that is not there is no error.</summary>
    public static void DeleteDirectory(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, true);
    }

    public static void DeleteDirectoryContent(string path)
    {
        if (!Directory.Exists(path))
            return;
        foreach (var file in Directory.GetFiles(path))
            File.Delete(file);
        foreach (var folder in Directory.GetDirectories(path))
            Directory.Delete(folder, true);
    }

    /// <summary>Moves a folder's content into target (created if needed), then removes the source folder.</summary>
    public static void MoveDirectory(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source))
            File.Move(file, Path.Combine(target, Path.GetFileName(file)), true);
        foreach (var folder in Directory.GetDirectories(source))
            MoveDirectory(folder, Path.Combine(target, Path.GetFileName(folder)));
        Directory.Delete(source, true);
    }

    /// <summary>Copies a folder's content into target, leaving out the top-level entries named in exclude.</summary>
    public static void CopyDirectoryContent(string source, string target, string[] exclude = null)
    {
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source))
            if (exclude == null || !exclude.Contains(Path.GetFileName(file)))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        foreach (var folder in Directory.GetDirectories(source))
            if (exclude == null || !exclude.Contains(Path.GetFileName(folder)))
                CopyDirectoryContent(folder, Path.Combine(target, Path.GetFileName(folder)));
    }

    /// <summary>Deletes the oldest files of a folder (and its subfolders) until it holds at most limitMB megabytes.</summary>
    public static void CleanDirectoryBySizeLimit(string path, long limitMB)
    {
        if (!Directory.Exists(path))
            return;
        var files = new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).ToList();
        var size = files.Sum(f => f.Length);
        foreach (var file in files)
        {
            if (size <= limitMB * 1024 * 1024)
                break;
            try
            {
                file.Delete();
                size -= file.Length;
            }
            catch (IOException)
            {
                // A file in use stays.
            }
        }
    }

    /// <summary>Free space in megabytes of the Windows drive, where ProgramData and the program's folders live.</summary>
    public static int WindowsDriveFreeSpaceMB()
    {
        var drive = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows))!);
        return (int)(drive.AvailableFreeSpace / (1024 * 1024));
    }
}
