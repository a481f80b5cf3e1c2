/*
 * Routes reported exceptions to subscribers of a static event. With no subscribers, reports are
 * silently dropped.
 */
using System;

namespace GalvaFen.Core
{
    public static class ExceptionsHandler
    {
        public static event EventHandler<Exception> ExceptionThrown;

        public static void HandleException(Exception exception)
        {
            ExceptionThrown?.Invoke(null, exception);
        }
    }
}
