using System.IO;

/// <summary>
/// Appends text lines to a log file kept on this device, Name_yyyyMMdd.txt in a folder under
/// the data path; such files are not uploaded.
/// </summary>
public class LocalLogger
{
    private readonly string path;

    public LocalLogger(string directory, string name)
    {
        path = DataManagement.PathForDataFile(directory, $"{name}_{System.DateTime.Now:yyyyMMdd}.txt", true);
    }

    public void PushLine(string line) => PushLines(new[] { line });

    public void PushLines(string[] lines)
    {
        lock (this)
        {
            File.AppendAllLines(path, lines);
        }
    }
}
