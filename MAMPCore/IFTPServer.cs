namespace MAMPCore.Utility
{
    using System.Collections.Generic;

    /// <summary>
    /// A remote file server session (FTP, FTPS or SFTP) that works relative to its current
    /// directory, as the remote operations walk the server: names are relative unless they begin
    /// with "/", and ".." steps up.
    /// </summary>
    public interface IFTPServer
    {
        /// <summary>Logs in; a refused login or an unreachable server throws.</summary>
        void Connect();

        void Disconnect();

        /// <summary>A fresh login that keeps the current directory.</summary>
        void ReconnectFTP();

        void ChangeDirectory(string path);

        /// <summary>Creates the folder unless it exists.</summary>
        void CreateDirectory(string name);

        /// <summary>Deletes the folder with everything in it.</summary>
        void DeleteDirectory(string name);

        /// <summary>Deletes the file; a file that is not there is only logged.</summary>
        void DeleteFile(string name);

        /// <summary>
        /// Uploads a local file under the remote name, overwriting it; progress gets percentages.
        /// False when the upload failed.
        /// </summary>
        bool UploadFile(string remoteName, string localFile, NetworkHelper.HandleRequestInIntOutVoid progress = null);

        /// <summary>Names of the files and folders in the current directory, dot names included.</summary>
        ICollection<string> ListCurrentDirectory();

        ICollection<string> GetAllFoldersInCurrentFolder();
    }
}
