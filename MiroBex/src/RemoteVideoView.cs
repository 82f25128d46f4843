/*
 * Describes one remote video stream: the sending user, the stream id, the codec, the username, the
 * frame size, the stream type and the rotation. Everything is held in public fields set by the
 * constructor, with rotation starting at None and foreground starting at true. Only IsInForeground
 * raises a property-change notification.
 */
using System;

using Xamarin.Forms;

using Vclient;

using Base;
using static Base.Util;
using Whiteboard;

namespace MiroBex
{
    public class RemoteVideoView : View
    {
        public ulong userId;
        public ushort streamId;
        public MediaCodec codecType;
        public string username;
        public int w;
        public int h;
        public Rotation rotation;

        private bool m_isInForeground;
        public StreamType streamType;

        public RemoteVideoView(UInt64 aUserId, ushort aStreamId, MediaCodec aCodecType, string aUsername, int aWidth, int aHeight, StreamType aStreamType)
        {
            userId = aUserId;
            streamId = aStreamId;
            codecType = aCodecType;
            username = aUsername;
            w = aWidth;
            h = aHeight;
            streamType = aStreamType;
            rotation = Base.Util.Rotation.None;
            m_isInForeground = true;
        }

        /// <summary>
        /// The setter notifies only on a real change: because the value starts true, setting it to
        /// true notifies nothing, while setting it to false raises "IsInForeground" once.
        /// </summary>
        public bool IsInForeground
        {
            get
            {
                return m_isInForeground;
            }
            set
            {
                if (m_isInForeground != value)
                {
                    m_isInForeground = value;
                    OnPropertyChanged("IsInForeground");
                }
            }
        }
    }
}
