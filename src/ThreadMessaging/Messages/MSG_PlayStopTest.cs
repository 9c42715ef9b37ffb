/*
 * Carries the loop count for a play/stop test message of type MSG_PlayStopTest.
 */
namespace ThreadMessaging.Messages
{
    public class MSG_PlayStopTest : BaseMessage
    {
        
        public readonly int LoopCount;
        public MSG_PlayStopTest(int count) 
            : base(MessageType.MSG_PlayStopTest)
        {
            this.LoopCount = count;
        }
    }
}
