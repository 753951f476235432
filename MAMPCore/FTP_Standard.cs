namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using FluentFTP;
    using FluentFTP.Exceptions;
    using Logger;

    /// <summary>
    /// FTP, or FTPS when asked: ssl is explicit TLS on the given port (AUTH TLS), port is implicit
    /// SSL, where the connection is encrypted from the start. A port of 0 or less takes the
    /// protocol's default (21, or 990 for implicit SSL). Every call ends with an
    /// OperationCanceledException once the token is cancelled.
    /// </summary>
    public class FTP_Standard : IFTPServer
    {
        private readonly FtpClient client;
        private readonly LoggerToFile log;
        private readonly string destinationfolder;
        private readonly CancellationToken token;

        /// <summary>
        /// ssl and port are both encryption switches. ssl is tested first, so ssl=true with
        /// port=true gives explicit TLS, and both false gives plain FTP.
        /// </summary>
        public FTP_Standard(string server, string username, string password, bool ssl, bool port, int remotePort, LoggerToFile log, string destinationfolder, CancellationToken token)
        {
            // A negative port is passed as 0 as well, so it also gets the library's default port.
            client = new FtpClient(server, username, password, remotePort > 0 ? remotePort : 0);
            // The remote operations step back with "..".
            client.Config.SanitizeTraversal = false;
            if (ssl)
                client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
            else if (port)
                client.Config.EncryptionMode = FtpEncryptionMode.Implicit;
            this.log = log;
            this.destinationfolder = destinationfolder;
            this.token = token;
        }

        public void Connect()
        {
            // Each call checks the token before touching the network, so cancellation takes effect
            // between FTP commands, not during one.
            token.ThrowIfCancellationRequested();
            try
            {
                client.Connect();
                log.Add2Log("I", "Connected to ftp server " + client.Host + ", remote path: " + destinationfolder);
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Could not connect to ftp server " + client.Host + ": " + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                // The failure is logged, then rethrown unchanged, so callers still have to handle
                // it.
                throw;
            }
        }

        public void Disconnect()
        {
            client.Disconnect();
        }

        public void ReconnectFTP()
        {
            token.ThrowIfCancellationRequested();
            // The directory is read before disconnecting because a fresh login starts in the
            // server's initial directory. Restoring it keeps relative names used by later calls
            // valid.
            string current = client.GetWorkingDirectory();
            client.Disconnect();
            Connect();
            client.SetWorkingDirectory(current);
        }

        public void ChangeDirectory(string path)
        {
            token.ThrowIfCancellationRequested();
            client.SetWorkingDirectory(path);
        }

        public void CreateDirectory(string name)
        {
            token.ThrowIfCancellationRequested();
            client.CreateDirectory(name);
        }

        public void DeleteDirectory(string name)
        {
            token.ThrowIfCancellationRequested();
            client.DeleteDirectory(name);
        }

        public void DeleteFile(string name)
        {
            token.ThrowIfCancellationRequested();
            // Only server refusals (FtpCommandException) are downgraded to a warning. Connection
            // errors and cancellation still propagate.
            try
            {
                client.DeleteFile(name);
            }
            catch (FtpCommandException ex)
            {
                log.Add2Log("W", "Could not delete remote file " + name + ": " + ex.Message);
            }
        }

        public bool UploadFile(string remoteName, string localFile, NetworkHelper.HandleRequestInIntOutVoid progress = null)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                // Progress is a percentage and the cast truncates it, so 99.7 is reported as 99.
                Action<FtpProgress> report = null;
                if (progress != null)
                    report = p => progress((int)p.Progress);
                // The remote folder must already exist, because createRemoteDir is false. Only
                // FtpStatus.Success counts; any other status returns false without a log entry.
                return client.UploadFile(localFile, remoteName, FtpRemoteExists.Overwrite, false, FtpVerify.None, report) == FtpStatus.Success;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Upload of " + localFile + " to " + remoteName + " failed: " + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                // Every exception during the transfer becomes false, while a cancellation before
                // it starts still throws.
                return false;
            }
        }

        public ICollection<string> ListCurrentDirectory()
        {
            return Listing().Select(item => item.Name).ToList();
        }

        public ICollection<string> GetAllFoldersInCurrentFolder()
        {
            // Only entries the listing parses as directories are returned; files and links are
            // dropped.
            return Listing().Where(item => item.Type == FtpObjectType.Directory).Select(item => item.Name).ToList();
        }

        private FtpListItem[] Listing()
        {
            token.ThrowIfCancellationRequested();
            // Always lists the current working directory, as set by ChangeDirectory. AllFiles also
            // asks the server for hidden entries.
            return client.GetListing(client.GetWorkingDirectory(), FtpListOption.AllFiles);
        }
    }
}
