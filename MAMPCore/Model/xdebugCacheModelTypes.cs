namespace MAMPCore.Model
{
    /// <summary>
    /// Selects which extras operation runs: adding or removing a package, or deleting a host.
    /// The main window names them install, remove, removeHost and removeAllHosts; the CTRLP
    /// ones are the control panel's requests to remove one or all hosts.
    /// </summary>
    public enum EnumExtrasAction
    {
        AddPackage,
        RemovePackage,
        DeleteHost,
        install,
        remove,
        removeHost,
        removeAllHosts,
        CTRLPREMOVEVIRTUALHOST,
        CTRLPREMOVEALLVIRTUALHOSTS
    }
    /// <summary>
    /// Lowercase names are kept as declared; ok, the first member, is the default value.
    /// The app's start (App.CheckDataForStartup) reads the others: FatalNoStartWarning no trial
    /// data yet, MatchOkPeriodInSerial a running trial, NoKeyFound a trial over, NoMatch a refused
    /// serial, Fatal a fatal state; MatchOk, an accepted serial, is never answered.
    /// </summary>
    public enum xdebugCacheModelTypes
    {
        ok,
        confnotvalid,
        expired,
        demo,
        failed,
        trialactive,
        NoKeyFound,
        MatchOk,
        MatchOkPeriodInSerial,
        NoMatch,
        Fatal,
        FatalNoStartWarning
    }

    /// <summary>What follows a change of the PHP version: nothing, or reconfiguring the servers.</summary>
    public enum PostPHPSetActions { noaction, startreconfigure }

    /// <summary>The choices of the Windows Defender warning.</summary>
    public enum enumWindowsDefenderOptions { add_to_file, add_to_host, exclude, do_not_uninstall, close }
}
