// Replacement for the BGC library's DataManagement: paths under Application.persistentDataPath.
using System.IO;
using UnityEngine;

public static class DataManagement
{
    public static string RootDirectory => Application.persistentDataPath;

    /// <summary>A directory under the data path (callers ask for global ones only); created when missing.</summary>
    public static string PathForDataDirectory(string directory, bool global)
    {
        string path = Path.Combine(RootDirectory, directory);
        Directory.CreateDirectory(path);
        return path;
    }

    public static string PathForDataFile(string directory, string fileName, bool global) =>
        Path.Combine(PathForDataDirectory(directory, global), fileName);

    /// <summary>Nested directory under the data path, e.g. ("Modules", "DSI"); created when missing.</summary>
    public static string PathForDataSubDirectory(params string[] directories) =>
        PathForDataDirectory(Path.Combine(directories), true);

    public static bool DataDirectoryExists(string directory) =>
        Directory.Exists(Path.Combine(RootDirectory, directory));
}
