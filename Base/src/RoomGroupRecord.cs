/*
 * Holds a group's identifier and name with a list of room records, which the constructor creates
 * empty for callers to fill.
 */
using static Base.Util;
using System.Collections.Generic;

namespace Base
{
    public class RoomGroupRecord
    {
        public ulong          groupId;
        public string         groupName;
        public List<RoomRecord> rooms;

        public RoomGroupRecord(ulong _groupId, string _groupName)
        {
            groupId   = _groupId;
            groupName = _groupName;
            rooms     = new List<RoomRecord>();
        }
    }
}
