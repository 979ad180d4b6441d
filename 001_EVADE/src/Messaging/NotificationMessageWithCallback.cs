using System;

namespace EVADE.Messaging
{
    /// <summary>
    /// Carries a typed payload alongside the notification token and callback, which the base type
    /// handles.
    /// </summary>
    public class NotificationMessageWithCallback<ContentType> : NotificationMessageWithCallback
    {
        public ContentType Content { get; set; }

        /// <summary>
        /// Content is stored as given, and a null value is kept.
        /// </summary>
        public NotificationMessageWithCallback(ContentType content, string notification, Delegate callback) : base(notification, callback)
        {
            Content = content;
        }
    }
}
