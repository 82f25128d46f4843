/*
 * Pairs an Id with an int count and moves it through an ObjectMsg as a 16-bit id followed by a
 * 32-bit value. Recv reads in the same order Send writes.
 */
using System;

namespace Base.Metrics
{
    public class MetricValue
    {
        //
        // count
        //
        private Id _id;
        private int _value;

        public Id Id
        {
            get { return _id; }
        }

        public int Value
        {
            get { return _value; }
        }

        public MetricValue(Id aId, int aValue)
        {
            _id = aId;
            _value = aValue;
        }

        public void Send(ObjectMsg aMsg)
        {
            aMsg.SendUInt16((ushort)_id);
            // Unchecked casts round-trip negatives: -1 goes out as 4294967295 and Recv turns it
            // back into -1.
            aMsg.SendUInt32((uint)_value);
        }

        public void Recv(ObjectMsg aMsg)
        {
            ushort value = aMsg.ReadUInt16();
            // For an unknown id the 4-byte value is read and discarded, so the bytes after it
            // stay in step.
            if (Enum.IsDefined(typeof(Id), Enum.ToObject(typeof(Id), value)))
            {
                _id = (Id)Enum.ToObject(typeof(Id), value);
                _value = (int)aMsg.ReadUInt32();
            }
            else
            {
                aMsg.ReadUInt32();
                // Unknown ids become Id.Unknown with a value of 0.
                _id = Base.Metrics.Id.Unknown;
                _value = 0;
            }
        }

    }
}
