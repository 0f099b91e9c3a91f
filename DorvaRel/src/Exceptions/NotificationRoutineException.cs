using System;

namespace DorvaRel.Exceptions
{
    /// <summary>
    /// Custom Exception class used for the new new event routines feature
    /// </summary>
    public class NotificationRoutineException : ApplicationException
    {
        /// <summary>
        /// Constructor for NotificationRoutineException class
        /// </summary>
        /// <param name="exceptionMessage">Exception message</param>
        public NotificationRoutineException(string exceptionMessage) : base(exceptionMessage)
        {
            var logger = Helper.MelretroAppContainer.
                              ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;

            logger.Error("NotificationRoutineException - " + exceptionMessage);
        }

        /// <summary>
        /// Constructor for NotificationRoutineException class
        /// </summary>
        /// <param name="exceptionMessage">Exception message</param>
        /// <param name="ex">Exception</param>
        public NotificationRoutineException(string exceptionMessage, Exception ex) : base(exceptionMessage, ex)
        {
            var logger = Helper.MelretroAppContainer.
                              ResolveInstance(typeof(TracerX.Logger)) as TracerX.Logger;

            logger.Error("NotificationRoutineException - " + exceptionMessage, ex.StackTrace);
        }
    }
}
