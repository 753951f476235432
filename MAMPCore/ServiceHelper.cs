/*
 * Controls Windows services and looks up directory permissions through static calls.
 * IsServiceActive reads a service's status. ServiceRun acts only on a stopped service and
 * ServiceStop only on a running one; each blocks until the change completes, then invokes the
 * optional callback on the same thread. Start failures are rethrown in one message form, while
 * stop failures go to the shared exceptionStopHandler and end in false. A chain of stops built on
 * the callback therefore halts at the first service that fails to stop.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace MAMPCore.Utility
{
    static public class ServiceHelper
    {
        #region "Callback-Delegate"

        public delegate void HandleRequest();

        public delegate void HandleRequestWithResult(string result);

        public delegate void HandleRequestWithObject(object sender);

        public delegate void HandleRequestWithProcessID(int ProcID);

        public delegate void HandleRequestWithIntArgument(int id);

        public delegate void HandleRequestWithBool(bool condition);

        /// <summary>
        /// param: request: delegate that is called when the condition condition is achieved
        /// </summary>
        public delegate void HandleRequestWithDelegateArgument(HandleRequest arg);

        /// <summary>
        /// ServiceStop hands its caught exceptions to this type through exceptionStopHandler, and
        /// ServicesStartManager uses it for its start-failure handler.
        /// </summary>
        public delegate void HandleErrorRequest(Exception e);

        /// <summary>
        /// param: delArgument: delegate that is called when the condition condition is achieved
        /// param: condition: indicates type of delArgument
        /// </summary>
        public delegate void HandleRequestWithDelegateAsArgument(HandleRequestWithBool delArgument);

        public delegate void HandleRequestWithBoolAndDelegateAsArgumentAndBool(bool condition, HandleRequestWithBool delArgument, bool secondCondition);

        #endregion "Callback-Delegate"

        #region "Win32 lib-functions"

        private const uint SERVICE_NO_CHANGE = 0xffffffff;
        private const uint SERVICE_QUERY_CONFIG = 0x00000001;
        private const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        private const uint SC_MANAGER_ALL_ACCESS = 983103;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool ChangeServiceConfig(IntPtr hService,
                                                               uint nServiceType, uint nStartType, uint nErrorControl,
                                                               string lpBinaryPathName, string lpLoadOrderGroup,
                                                               IntPtr lpdwTagId, [In] char[] lpDependencies,
                                                               string lpServiceStartName, string lpPassword,
                                                               string lpDisplayName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr OpenService(IntPtr hSCManager, String lpServiceName, UInt32 dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint dwAccess);

        #endregion "Win32 lib-functions"

        /// <summary>
        /// Static and shared by every caller; when it is null, a stop failure is swallowed and
        /// ServiceStop only returns false.
        /// </summary>
        public static HandleErrorRequest exceptionStopHandler;

        /// <summary>
        /// Check for service status
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsServiceActive(string serviceName)
        {
            try
            {
                // The controller targets the local machine; reading Status for a name that is not
                // installed throws, and the catch turns that into false.
                var sc = new ServiceController();
                sc.ServiceName = serviceName;
                // Compares the status enum's name with the configured constants; pending states
                // such as StartPending or StopPending match neither and fall through to false.
                if (sc.Status.ToString() == Constants.serviceStatusRunning)
                {
                    return true;
                }
                if (sc.Status.ToString() == Constants.serviceStatusStopped)
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Start the win32 service if the service is inactive
        /// </summary>
        public static bool ServiceRun(string serviceName, HandleRequest request)
        {
            try
            {
                var sc = new ServiceController();
                sc.ServiceName = serviceName;
                // Only a stopped service is started; a running or pending one returns false
                // without calling request.
                if (sc.Status.ToString() == Constants.serviceStatusStopped)
                {
                    sc.Start();
                    var timeout = new TimeSpan(0, 0, Constants.serviceruntimeout);
                    // WaitForStatus throws once Constants.serviceruntimeout seconds pass without
                    // Running, and the catch below turns that into the start-failure exception.
                    sc.WaitForStatus(ServiceControllerStatus.Running, timeout);

                    if (request != null)
                    {
                        // Runs on the caller's thread after the service reached Running; an
                        // exception thrown by it is also reported as a start failure of this
                        // service.
                        request();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                Exception ex = e;
                // An exception already in this form is kept, so it is not wrapped twice when
                // rethrown through nested calls; any other error, including a missing service,
                // becomes "ServiceStartFailed:<name>" and its own message is dropped.
                if (!e.Message.StartsWith("ServiceStartFailed"))
                {
                    ex = new Exception("ServiceStartFailed" + ":<" + serviceName + ">");
                }
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// Stops the win32 service if the service is active
        /// </summary>
        public static bool ServiceStop(string serviceName, HandleRequest request)
        {
            try
            {
                var sc = new ServiceController();
                sc.ServiceName = serviceName;

                // Only a running service is stopped; any other state returns false and skips
                // request.
                if (sc.Status.ToString() == Constants.serviceStatusRunning)
                {
                    sc.Stop();
                    // No timeout is given, so this blocks until the service reports Stopped.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    if (request != null)
                    {
                        request();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                // On failure request is never called, which ends any stop chain built on it.
                if (exceptionStopHandler != null)
                {
                    exceptionStopHandler(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Get the rights of a user on a directory
        /// </summary>
        /// <param name="path"></param>
        /// <param name="NtAccountName"></param>
        /// <returns></returns>
        public static System.Security.AccessControl.FileSystemRights GetAllRulesForDirAndUser(string path, string NtAccountName)
        {
            if (!System.IO.Directory.Exists(path))
            {
                throw new ArgumentException(string.Empty);
            }

            var di = new System.IO.DirectoryInfo(path);

            System.Security.AccessControl.DirectorySecurity ds = di.GetAccessControl(System.Security.AccessControl.AccessControlSections.All);
            System.Security.AccessControl.AuthorizationRuleCollection acl2 = ds.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));

            foreach (System.Security.AccessControl.AuthorizationRule acl in acl2)
            {
                // Case-insensitive match on the full account name; the first matching rule wins
                // whether it allows or denies, and rights from further rules for the same account
                // are not combined.
                if (acl.IdentityReference.Value.Equals(NtAccountName,
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    System.Security.AccessControl.FileSystemRights rights = ((System.Security.AccessControl.FileSystemAccessRule)acl).FileSystemRights;
                    return rights;
                }
            }
            // An account with no rule on the directory throws IOException instead of returning
            // empty rights.
            throw new System.IO.IOException(string.Empty);
        }
    }
}
