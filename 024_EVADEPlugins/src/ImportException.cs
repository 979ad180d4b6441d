/*
 * Signals a failed import and can carry the number of the source line where the failure happened.
 */
using System;
namespace EVADE.Plugins
{
    public class ImportException : Exception
    {
        /// <summary>
        /// Stays null when a constructor without a lineNumber argument is used, and only the
        /// constructors assign it.
        /// </summary>
        public long? LineNumber { get; private set; }
        public ImportException(string message) : base(message) { }
        public ImportException(string message, Exception innerException) : base(message, innerException) { }
        public ImportException( long lineNumber, string message) : base(message)
        {
            this.LineNumber = lineNumber;
        }
        public ImportException( long lineNumber, string message, Exception innerException) : base(message, innerException)
        {
            this.LineNumber = lineNumber;
        }
        public ImportException() { }
    }
}
