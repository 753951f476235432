namespace ZENVOFEN.Model
{
    /// <summary>
    /// What the embedded browser window binds to: the address it shows.
    /// </summary>
    public class BrowserControl
    {
        public string Url { get; set; }
    }
}
