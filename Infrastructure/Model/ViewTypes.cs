namespace Infrastructure.Model
{
    /// <summary>
    /// The pages of the main window that a view can ask the shell to show.
    /// </summary>
    public enum SelectViewType
    {
        Hosts,
        Ports,
        EditorSettings,
        Apache,
        Nginx,
        MySQL,
        DynDNS,
        SMTP,
        PHP,
        Python,
        Perl,
        Ruby,
        Memcached,
        Redis,
        Cloud,
        Extras,
    }

    /// <summary>
    /// The log files a view can ask the shell to open.
    /// </summary>
    public enum LogOpenType
    {
        Apache,
        Nginx,
        MySQL,
        PHP,
        DynDNS,
        SMTP,
        Memcached,
        Redis,
        DropBoxLocation,
    }
}
