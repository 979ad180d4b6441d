/*
 * Logs a message at a given Severity level, with or without an exception.
 */
using System;


namespace EVADE.Services
{
    public interface ILogger
    {
        void Log(Severity severity, string message);
        void Log(Severity severity, string message, Exception ex);
    }
}
