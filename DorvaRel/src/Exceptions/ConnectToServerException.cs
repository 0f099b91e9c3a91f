using System;

namespace DorvaRel.Exceptions
{
    /// <summary>
    /// Custom Exception class used by Connect to Server plugin
    /// </summary>
    public class ConnectToServerException : ApplicationException
    {
        /// <summary>
        /// Constructor for ConnectToServerException class
        /// </summary>
        /// <param name="exceptionMessage">Exception message</param>
        public ConnectToServerException(string exceptionMessage) : base(exceptionMessage)
        {
            var logger = Helper.MelretroAppContainer.
                              ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;

            logger.Error("ConnectToServerException - " + exceptionMessage);
        }

        /// <summary>
        /// Constructor for ConnectToServerException class
        /// </summary>
        /// <param name="exceptionMessage">Exception message</param>
        /// <param name="ex">Exception</param>
        public ConnectToServerException(string exceptionMessage, Exception ex) : base(exceptionMessage, ex)
        {
            var logger = Helper.MelretroAppContainer.
                              ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;

            logger.Error("ConnectToServerException - " + exceptionMessage, ex.StackTrace);
        }
    }
}
