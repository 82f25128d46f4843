/*
 * Pairs an ObjectMsg with a ushort index; Stream keeps its incoming messages as a list of these
 * pairs.
 */
using System;

namespace Base
{
    public class MsgOrder
    {
        public ObjectMsg msg;
        public ushort idx;

        public MsgOrder(UInt16 aIdx, ObjectMsg aMsg)
        {
            idx = aIdx;
            msg = aMsg;
        }
    }
}
