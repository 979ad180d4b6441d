using System;

namespace EVADE.Messaging
{
    /// <summary>
    /// A notification whose recipient answers through the callback. Execute runs the callback at
    /// once, on the recipient's thread, and returns its result.
    /// </summary>
    public class NotificationMessageWithCallback : NotificationMessage
    {
        private readonly Delegate _callback;

        public NotificationMessageWithCallback(string notification, Delegate callback) : base(notification)
        {
            _callback = callback;
        }

        public object Execute(params object[] arguments)
        {
            return _callback.DynamicInvoke(arguments);
        }
    }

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
