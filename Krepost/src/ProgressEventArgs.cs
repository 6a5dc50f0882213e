using System;

/// <summary>
/// One progress line of a job, handed from the worker thread to the page that shows it.
/// </summary>
public sealed class ProgressEventArgs : EventArgs
{
    public enum LogLevel
    {
        Info
    }

    public readonly LogLevel Level;
    public readonly string Message;
    public readonly object Source;

    public ProgressEventArgs(LogLevel level, string message, object source)
    {
        Level = level;
        Message = message;
        Source = source;
    }
}
