using System;
using System.IO;

/// <summary>
/// The progress log of the export and import pages: each message is appended to the log file,
/// and the last one is kept for the page's status line.
/// </summary>
public sealed class ArchiveWriter
{
    private readonly string path;
    private string lastMessage = string.Empty;

    public ArchiveWriter(string path)
    {
        this.path = path;
    }

    /// <summary>
    /// Starts a new run: the status line is empty until its first message.
    /// </summary>
    public void Reset()
    {
        this.lastMessage = string.Empty;
    }

    public void Append(string message)
    {
        this.lastMessage = message;
        File.AppendAllText(this.path, message + Environment.NewLine);
    }

    public string GetLastMessage()
    {
        return this.lastMessage;
    }
}
