namespace Logger
{
    /// <summary>
    /// A log that takes lines with a level ("I", "E", ...); LoggerToFile writes them to a file.
    /// </summary>
    public interface ILogger
    {
        void Add2Log(string level, string text);

        void AddToLog(string level, string text);
    }
}
