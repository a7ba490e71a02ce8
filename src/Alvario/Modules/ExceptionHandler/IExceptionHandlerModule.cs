using System;
using Alvario.Modules.Core;

namespace Alvario.Modules.ExceptionHandler
{
    /// <summary>
    /// Provides interface for handling exceptions and sending them to a logging
    /// server like graylog.
    /// </summary>
    internal interface IExceptionHandlerModule : IModule
    {
        /// <summary>
        /// Calls the callback method whenever an exception should be handled
        /// </summary>
        event ExceptionCallback Callback;

        /// <summary>
        /// Handles the next exception in the exception queue and calls the followed method.
        /// </summary>
        void HandleNextException();

        /// <summary>
        /// Adds an exception type to the harmless exceptions which won't
        /// be handled.
        /// </summary>
        void AddToHarmless(Type type);

        /// <summary>
        /// A custom method for realizing the graylog connection and sending stack traces
        /// to the graylog server.
        /// </summary>
        void UseGraylog(ExceptionHandlerModule.GraylogSettings settings);
    }
}
