namespace ThreadMessaging
{
    public enum MessageType
    {
        MSG_PlayStopTest
    }

    /// <summary>
    /// A message handed to a worker thread; its type tells the worker what to do.
    /// </summary>
    public class BaseMessage
    {
        public readonly MessageType Type;

        public BaseMessage(MessageType type)
        {
            this.Type = type;
        }
    }
}
