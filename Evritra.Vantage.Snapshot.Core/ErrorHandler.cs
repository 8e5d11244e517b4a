using System;

using Evritra.VantageService.Utilities;

namespace Evritra.Vantage.Snapshot.Core
{
    /// <summary>
    /// One shared instance for the process. Every failure passed to Handle becomes a single error
    /// log line that carries only the exception message.
    /// </summary>
    public sealed class ErrorHandler
    {
        #region Singleton

        /// <summary>
        ///   Instance of the ErrorHandler singleton
        /// </summary>
        private static readonly ErrorHandler _instance = new ErrorHandler();

        /// <summary>
        ///   Constructor for ErrorHandler
        /// </summary>
        private ErrorHandler()
        {
        }

        /// <summary>
        ///   Get instance of ErrorHandler singleton
        /// </summary>
        /// <returns> Singleton instance of ErrorHandler class </returns>
        public static ErrorHandler GetInstance()
        {
            return _instance;
        }

        #endregion

        /// <summary>
        ///   Generic function with try-catch block to wrap existing functions in.
        ///   Error handling is perfomed if needed.
        /// </summary>
        /// <typeparam name="T"> Type of the function's return value.</typeparam>
        /// <param name="func"> The function we are wrapping the try-catch block around </param>
        /// <returns> The return result of the input function, otherwise the default value of the return type if i.e.
        ///   exceptions are thrown </returns>
        public T TryExecute<T>(Func<T> func)
                where T : class
        {
            // Exceptions thrown by func are caught here and never reach the caller. The caller
            // only sees the return value.
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                Handle(ex);
                // T is constrained to class, so this is always null. Callers can't tell a failure
                // from a func that returned null.
                return default(T);
            }
        }

        /// <summary>
        ///   A override to TryExecuting that allows passing an object to return instead of null in the event of failure.
        /// </summary>
        /// <typeparam name="T"> Type of the function's return value.</typeparam>
        /// <param name="func"> The function we are wrapping the try-catch block around </param>
        /// <param name="errorResult"> The value to return on an exception.</param>
        /// <returns> The return result of the input function, otherwise the errorResult if i.e.
        ///   exceptions are thrown </returns>
        public T TryExecute<T>(Func<T> func,
                               T errorResult)
        {
            // This overload has no class constraint, so value types work too. A failure is only
            // distinguishable when errorResult differs from every successful result.
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                Handle(ex);
                return errorResult;
            }
        }

        /// <summary>
        ///   Handler for exceptions
        /// </summary>
        /// <param name="ex"> Exception </param>
        public void Handle(Exception ex)
        {
            Log(ex);
        }

        /// <summary>
        ///   Exeception logger
        /// </summary>
        /// <param name="ex"> Exception </param>
        private void Log(Exception ex)
        {
            // Only the message is written. The stack trace and inner exceptions are not logged.
            LogUtil.Logger.Error("Exception: " + ex.Message);
        }
    }
}
