namespace Infrastructure.Model
{
    /// <summary>
    /// Which log or folder the main window opens when asked through OpenLogAggregator.
    /// </summary>
    public enum LogOpenType
    {
        DropBoxLocation
    }
}
