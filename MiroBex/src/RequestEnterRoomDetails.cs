/*
 * A plain data holder for a room entry request: the inviter's id and name, plus the room's id,
 * type and key.
 */
using Xamarin.Forms;
using System;

namespace MiroBex
{
    public class RequestEnterRoomDetails
    {
        public UInt64 InvitorId;
        public string InvitorName;
        public UInt64 RoomId;
        public Base.Util.RoomType RoomType;
        public string RoomKey;
    }
}
