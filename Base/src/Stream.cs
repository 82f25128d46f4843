/*
 * Holds one stream's queues: incoming messages paired with their indexes, and outgoing messages
 * that are taken off the front in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    public class Stream
    {
        public Boolean sending;
        public List<MsgOrder> incomingMsg;
        public List<ObjectMsg> outGoingMessages;
        public UInt16 nextBlobId;
        public UInt16 streamId;

        public Stream()
        {
            incomingMsg = new List<MsgOrder>();
            outGoingMessages = new List<ObjectMsg>();
        }

        /// <summary>
        /// Removes and returns the oldest outgoing message, or null when the queue is empty.
        /// </summary>
        public ObjectMsg TakeFirstOutGoingMsg()
        {
            if (outGoingMessages.Count > 0)
            {
                ObjectMsg m;
                m = outGoingMessages[0];
                outGoingMessages.RemoveAt(0);
                return m;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Increments before returning, so from the initial 0 the first id is 1; in unchecked
        /// arithmetic an id of 65535 wraps to 0.
        /// </summary>
        public UInt16 GetNextBlobId()
        {
            nextBlobId += 1;
            return nextBlobId;
        }
    }

}
