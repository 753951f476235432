namespace MAMPCore.Utility
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Logger;
    using Renci.SshNet;
    using Renci.SshNet.Sftp;

    /// <summary>
    /// SFTP with a password (port 22 when the port is 0 or less). It takes the same flags as
    /// FTP_Standard; SSH encrypts on its own, so they change nothing. Every call ends with an
    /// OperationCanceledException once the token is cancelled.
    /// </summary>
    public class SFTP : IFTPServer
    {
        private readonly SftpClient client;
        private readonly LoggerToFile log;
        private readonly CancellationToken token;

        /// <summary>
        /// ssl and port are ignored. Only remotePort is used, and values of 0 or less give 22.
        /// </summary>
        public SFTP(string server, string username, string password, bool ssl, bool port, int remotePort, LoggerToFile log, CancellationToken token)
        {
            client = new SftpClient(server, remotePort > 0 ? remotePort : 22, username, password);
            this.log = log;
            this.token = token;
        }

        public void Connect()
        {
            token.ThrowIfCancellationRequested();
            try
            {
                client.Connect();
                log.Add2Log("I", "Connected to sftp server " + client.ConnectionInfo.Host);
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown, so callers still see it.
                log.Add2Log("E", "Could not connect to sftp server " + client.ConnectionInfo.Host + ": " + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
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
            // A new SSH session starts in the login folder, so the working folder is kept and
            // restored.
            string current = client.WorkingDirectory;
            client.Disconnect();
            Connect();
            client.ChangeDirectory(current);
        }

        public void ChangeDirectory(string path)
        {
            token.ThrowIfCancellationRequested();
            client.ChangeDirectory(path);
        }

        public void CreateDirectory(string name)
        {
            token.ThrowIfCancellationRequested();
            // An existing folder is left alone, so repeated calls do not fail.
            if (!client.Exists(name))
                client.CreateDirectory(name);
        }

        public void DeleteDirectory(string name)
        {
            token.ThrowIfCancellationRequested();
            // SFTP removes only empty folders, so the contents go first, depth-first.
            foreach (ISftpFile item in Listing(name))
            {
                if (item.IsDirectory)
                    DeleteDirectory(item.FullName);
                else
                    client.DeleteFile(item.FullName);
            }
            client.DeleteDirectory(name);
        }

        public void DeleteFile(string name)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                // A failed delete is only logged as a warning; callers get no error.
                client.DeleteFile(name);
            }
            catch (Exception ex)
            {
                log.Add2Log("W", "Could not delete remote file " + name + ": " + ex.Message);
            }
        }

        public bool UploadFile(string remoteName, string localFile, NetworkHelper.HandleRequestInIntOutVoid progress = null)
        {
            token.ThrowIfCancellationRequested();
            try
            {
                using (FileStream input = File.OpenRead(localFile))
                {
                    // At least 1, so an empty file does not divide by zero. Example: 512 of 2048
                    // bytes sent reports 25.
                    long length = Math.Max(input.Length, 1);
                    Action<ulong> report = null;
                    if (progress != null)
                        report = sent => progress((int)((long)sent * 100 / length));
                    // true overwrites an existing remote file.
                    client.UploadFile(input, remoteName, true, report);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "Upload of " + localFile + " to " + remoteName + " failed: " + FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                return false;
            }
        }

        public ICollection<string> ListCurrentDirectory()
        {
            return Listing(client.WorkingDirectory).Select(item => item.Name).ToList();
        }

        public ICollection<string> GetAllFoldersInCurrentFolder()
        {
            return Listing(client.WorkingDirectory).Where(item => item.IsDirectory).Select(item => item.Name).ToList();
        }

        private IEnumerable<ISftpFile> Listing(string path)
        {
            token.ThrowIfCancellationRequested();
            // "." and ".." are dropped so listings and recursive deletes never revisit the folder
            // itself or its parent.
            return client.ListDirectory(path).Where(item => item.Name != "." && item.Name != "..");
        }
    }
}
