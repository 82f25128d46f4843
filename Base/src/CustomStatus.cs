/*
 * Stores a message id, a user mode and a message text given at construction; all three fields are
 * private and nothing here reads them back.
 */
using System;

namespace Base
{
    public class CustomStatus
    {
        private UInt64 msgId;
        private Util.UserMode msgType;
        private string message;

        public CustomStatus(UInt64 _msgId, Util.UserMode _msgType, string _message)
        {
            msgId   = _msgId;
            msgType = _msgType;
            message = _message;
        }
    }//End Class CustomStatus
}//End Namespace Base
