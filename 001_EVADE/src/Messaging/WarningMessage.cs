using System;

namespace EVADE.Messaging
{
    /// <summary>
    /// A warning the user can choose not to see again. The choice is remembered under ID, so each
    /// kind of warning keeps one fixed ID.
    /// </summary>
    public class WarningMessage
    {
        public string Message { get; set; }
        public Guid ID { get; set; }
    }
}
