namespace MAMPCore
{
    using System.ServiceModel;

    /// <summary>
    /// The service's state as the main app asks for it over a named pipe (WCF).
    /// </summary>
    [ServiceContract]
    public interface IMAMPPROServiceState
    {
        [OperationContract]
        string GetStateAsString();
    }
}
