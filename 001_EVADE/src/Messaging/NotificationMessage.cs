namespace EVADE.Messaging
{
    /// <summary>
    /// A notification token, with the object that sent it when the sender gives itself.
    /// Recipients register for the exact message type, so this type is not received by those
    /// registered for NotificationMessage&lt;T&gt;.
    /// </summary>
    public class NotificationMessage
    {
        public string Notification { get; private set; }

        public object Sender { get; private set; }

        public NotificationMessage(string notification)
        {
            Notification = notification;
        }

        public NotificationMessage(object sender, string notification) : this(notification)
        {
            Sender = sender;
        }
    }

    /// <summary>
    /// A notification token with a typed payload.
    /// </summary>
    public class NotificationMessage<T> : NotificationMessage
    {
        public T Content { get; private set; }

        public NotificationMessage(T content, string notification) : base(notification)
        {
            Content = content;
        }

        public NotificationMessage(object sender, T content, string notification) : base(sender, notification)
        {
            Content = content;
        }
    }
}
