/*
 * Creates and initializes a Bonjour services helper and logs each step to the supplied logger. Any
 * exception from construction or DoInitialization is caught and logged with its inner messages
 * rather than rethrown, so the controller itself is always created.
 */
using Logger;
using MAMPCore;
using MAMPCore.Helpers;
using MAMPCore.Utility;
using System;

namespace MAMPPROService.Modules
{

    /// <summary>
    /// Controlling bonjour services and publich host.
    /// </summary>
    public class BonjourServicesController
    {       
        /// <summary>
        /// Stays null if the helper's constructor throws, and is set but possibly not initialized
        /// if DoInitialization throws.
        /// </summary>
        MAMPCore.Helpers.BonjourServices bonjour;
        
        public BonjourServicesController(LoggerToFile log)
        {
            try
            {                
                log.Add2Log("I", "Starting services instance.");
                bonjour   = new MAMPCore.Helpers.BonjourServices();                
                log.Add2Log("I", "Bonjour services instance.");
                bonjour.DoInitialization();                
                log.Add2Log("I", "Initilized Bonjour services.");
            }
            catch (Exception ex)
            {
                log.Add2Log("E", "MAMP PRO could not initilize Bonjour services. Please check if Bonjour is properly configured and installed before using it publish virtual hosts.");
                log.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerException(ex));
                log.Add2Log("E", "Added exception data to log.");
            }

        }
        

        

    }
}
