/*
 * Writes a list of typed settings to an ObjectMsg and reads them back. The stream is one count
 * byte, then for each setting an Int32 id, a type-tag byte, and a value whose encoding the tag
 * selects, so SendSettings and ReadSettings must match case for case. Values are held as object,
 * and SendSettings uses dynamic dispatch to reach the Send overload for the runtime type.
 * ReadSettings stores the boxed value it read, so callers must unbox to the type that matches the
 * tag.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    public class UserSetting
    {
        /// <summary>
        /// m_settingId is a plain int, so ids not listed here pass through both directions
        /// unchanged.
        /// </summary>
        public enum Id
        {
            USmaxBuddies                = 5001,
            USmaxOwnedRooms             = 5003,
            USlargeEventCapacity        = 5004,
            USeventLeadTime             = 5005,
        }

        public int m_settingId;
        /// <summary>
        /// The tag can only be set by ReadSettings or the copy constructor; the public constructors
        /// leave it at 0.
        /// </summary>
        private byte m_dataType;
        public object m_settingValue;

        public UserSetting() 
        { 
        }

        public UserSetting(int settingId)
        {
            m_settingId = settingId;
            m_dataType = (byte)0;
        }

        private UserSetting(UserSetting us)
        { 
            // The value is copied as a reference, so both settings share one value object.
            m_settingId = us.m_settingId;
            m_dataType = us.m_dataType;
            m_settingValue = us.m_settingValue;
        }

        //SendSettings
        public static void SendSettings(List<UserSetting> settings, ref ObjectMsg msg)
        {
            int count = settings.Count;
            // One byte holds the count, so at most 255 fit; the cast truncates larger counts (300
            // becomes 44) while every setting is still written.
            msg.SendByte((byte)count);
            for (int i = 0; i < count; ++i)
            {
                UserSetting us = settings[i];

                msg.SendInt32(us.m_settingId);
                msg.SendByte(us.m_dataType);

                Util.MsgDataTypes type = (Util.MsgDataTypes)us.m_dataType;
                // A value whose runtime type does not fit the tag's overload throws at dynamic
                // binding; the id and tag are already written, so a placeholder value of the
                // tag's type is sent instead to keep the stream in step.
                try
                {
                    // An unknown tag writes no value bytes, which matches ReadSettings: its
                    // default case reads none either.
                    switch (type)
                    {
                    case Util.MsgDataTypes.MsgDataTypeInt32:
                        msg.SendInt32((dynamic)us.m_settingValue);
                        break;
                    case Util.MsgDataTypes.MsgDataTypeString:
                        msg.SendString((dynamic)us.m_settingValue);
                        break;
                    case Util.MsgDataTypes.MsgDataTypeBool:
                        // ReadSettings expects the byte 1 for true.
                        msg.SendByte(Convert.ToByte(us.m_settingValue));
                        break;
                    // TimeSpan values travel as strings, so the stored value must be a string at
                    // runtime.
                    case Util.MsgDataTypes.MsgDataTypeTimeSpan:
                        msg.SendString((dynamic)us.m_settingValue);
                        break;
                    case Util.MsgDataTypes.MsgDataTypeByte:
                        msg.SendByte((dynamic)us.m_settingValue);
                        break;
                    case Util.MsgDataTypes.MsgDataTypeInt16:
                        msg.SendInt16((dynamic)us.m_settingValue);
                        break;
                    case Util.MsgDataTypes.MsgDataTypeInt64:
                        msg.SendInt64((dynamic)us.m_settingValue);
                        break;
                    // Timestamps go out as UInt64, and ReadSettings boxes them as ulong.
                    case Util.MsgDataTypes.MsgDataTypeTimeStamp:
                        msg.SendUInt64((dynamic)us.m_settingValue);
                        break;
                    }
                }
                catch (Exception e)
                {
                    Logger.e(LogCategory.General, e);
                    SendDefaultValue(type, ref msg);
                }
            }
        }

        /// <summary>
        /// Writes a zero or empty value of the tag's wire type; an unknown tag writes nothing, as
        /// in SendSettings.
        /// </summary>
        private static void SendDefaultValue(Util.MsgDataTypes type, ref ObjectMsg msg)
        {
            switch (type)
            {
            case Util.MsgDataTypes.MsgDataTypeInt32: msg.SendInt32(0); break;
            case Util.MsgDataTypes.MsgDataTypeString:
            case Util.MsgDataTypes.MsgDataTypeTimeSpan: msg.SendString(""); break;
            case Util.MsgDataTypes.MsgDataTypeBool:
            case Util.MsgDataTypes.MsgDataTypeByte: msg.SendByte((byte)0); break;
            case Util.MsgDataTypes.MsgDataTypeInt16: msg.SendInt16((short)0); break;
            case Util.MsgDataTypes.MsgDataTypeInt64: msg.SendInt64(0L); break;
            case Util.MsgDataTypes.MsgDataTypeTimeStamp: msg.SendUInt64(0UL); break;
            }
        }

        //ReadSettings
        public static void ReadSettings(List<UserSetting> settings, ref ObjectMsg msg)
        {
            // Results are appended to the caller's list, which is not cleared first.
            int count = msg.ReadByte();
            for (int i = 0; i < count; ++i)
            {
                UserSetting us = new UserSetting();

                us.m_settingId = msg.ReadInt32();
                us.m_dataType = msg.ReadByte();

                Util.MsgDataTypes type = (Util.MsgDataTypes)us.m_dataType;
                switch(type)
                {
                case Util.MsgDataTypes.MsgDataTypeInt32:
                    us.m_settingValue = msg.ReadInt32();
                    break;
                case Util.MsgDataTypes.MsgDataTypeString:
                    us.m_settingValue = msg.ReadString();
                    break;
                case Util.MsgDataTypes.MsgDataTypeBool:
                    // Only the byte 1 reads as true; 0, 2 or any other byte reads as false.
                    us.m_settingValue = (msg.ReadByte() == 1);
                    break;
                case Util.MsgDataTypes.MsgDataTypeTimeSpan:
                    us.m_settingValue = msg.ReadString();
                    break;
                case Util.MsgDataTypes.MsgDataTypeByte:
                    us.m_settingValue = msg.ReadByte();
                    break;
                case Util.MsgDataTypes.MsgDataTypeInt16:
                    us.m_settingValue = msg.ReadInt16();
                    break;
                case Util.MsgDataTypes.MsgDataTypeInt64:
                    us.m_settingValue = msg.ReadInt64();
                    break;
                case Util.MsgDataTypes.MsgDataTypeTimeStamp:
                    us.m_settingValue = msg.ReadUInt64();
                    break;
                default:
                    // No value bytes are read here, and the boxed int 0 stands in for the value.
                    us.m_settingValue = 0;
                    Logger.DLog("--- Error --- don't know that setting type");
                    break;
                }
                settings.Add(us);
            }
        }
    }
}
