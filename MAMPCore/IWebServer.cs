namespace MAMPCore.Interfaces
{
    using System;
    using MAMPCore.Utility;

    /// <summary>
    /// A server the tool can start and stop. Operations report completion through OperationSuccess,
    /// OperationFailed or OperationException, and can be chained with SetNextProgramEntity.
    /// </summary>
    public interface IWebServer
    {
        string GetName();

        bool IsRunning();

        int GetPort();

        void StartProcesses();

        void StopProcesses();

        void OperationSuccess();

        void OperationFailed();

        void OperationException(System.Exception exc);

        /// <summary>
        /// Registers the request that runs next once this server's operation is finished.
        /// </summary>
        void SetNextProgramEntity(ServiceHelper.HandleRequest request);

        // When all operations are done, then StartNextOperation can call the next operation - typically one program, running after the other one was stopped
        void StartNextOperation();
    }
}
