/*
 * Parses video-frame messages into the public fields of one receiver and copies each frame's
 * payload into an unmanaged buffer that is reused from frame to frame. OnVideoFrame picks a parser
 * by opcode. Both parsers overwrite the header fields in wire order and, for codecs with a
 * payload, finish in ReadBytes, which grows the buffer when a frame does not fit. The instance
 * owns the buffer: Dispose or the finalizer frees it through Clean. A parse that fails partway
 * leaves a mix of old and new field values.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Base
{
    public class VideoReceiver : IDisposable
    {
        public bool m_greenScreen;
        public byte m_version;
        public ushort m_streamId;
        public ulong m_userId;
        public Util.StreamType m_streamType;
        public Util.MediaCodec m_codecType;
        public int m_width;
        public int m_height;
        public Util.Rotation m_rotation;
        /// <summary>
        /// Unmanaged block from AllocHGlobal; m_bufferAlloc is its capacity and m_bufferSize the
        /// byte count of the last payload read.
        /// </summary>
        public IntPtr m_buffer = IntPtr.Zero;
        public int m_bufferAlloc;
        public int m_bufferSize;
        public Util.FrameType m_frameType;
        public bool m_isBGR;
        public bool m_firstFrame;
        public int m_fps;
        public int m_spsSize;
        public byte[] m_sps;

        public VideoReceiver(ushort streamId, ulong userId, Util.StreamType streamType, Util.MediaCodec codecType, int width, int height)
        {
            m_streamId = streamId;
            m_userId = userId;
            m_streamType = streamType;
            m_codecType = codecType;
            m_width = width;
            m_height = height;
            m_rotation = Util.Rotation.ROTATION_0;
            m_isBGR = false;
            m_firstFrame = true;
            m_frameType = Util.FrameType.FT_D;
        }

        ~VideoReceiver()
        {
            // Reaching the finalizer means Dispose was not called; the instance is logged and the
            // buffer is still freed.
            DisposeUtils.LogUndisposed(this);
            Clean();
        }

        public void Dispose()
        {
            Clean();
            // Clean has already freed the buffer, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        private void Clean()
        {
            if (m_buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_buffer);
                // Zeroing the pointer and sizes makes repeated calls harmless and lets ReadBytes
                // allocate again.
                m_buffer = IntPtr.Zero;
                m_bufferAlloc = 0;
                m_bufferSize = 0;
            }
        }

        public bool OnVideoFrame(ObjectMsg msg)
        {
            // OP_VIDEO_STREAM and OP_VIDEO use the versioned layout and OP_STREAM_FRAME the old
            // fixed layout; any other opcode is rejected.
            if (msg.OpCode == OpMessage.OP_VIDEO_STREAM || msg.OpCode == OpMessage.OP_VIDEO)
                return ReadNewStyleMessage(msg);
            // True only when the header parsed and, where one is read, the payload copied in full.
            if (msg.OpCode == OpMessage.OP_STREAM_FRAME)
                return ReadOldStyleMessage(msg);
            return false;
        }

        private bool ReadNewStyleMessage(ObjectMsg msg)
        {
            m_version = msg.ReadByte();
            m_userId = msg.ReadUInt64();
            m_streamId = msg.ReadUInt16();
            m_frameType = (Util.FrameType)msg.ReadByte();

            m_codecType = (Util.MediaCodec)msg.ReadByte();
            m_width = msg.ReadUInt16();
            m_height = msg.ReadUInt16();
            m_rotation = (Util.Rotation)msg.ReadByte();
            m_fps = msg.ReadByte();

            m_isBGR = msg.ReadBool();
            
            // Cleared on every frame so codec data from an earlier frame does not carry over.
            m_spsSize = 0;
            m_sps = null;
            m_greenScreen = false;

            // H.264 and H.265 frames carry a length-prefixed SPS block ahead of the payload.
            if (m_codecType == Util.MediaCodec.MC_H264 || m_codecType == Util.MediaCodec.MC_H265)
            {
                m_spsSize = msg.ReadByte();
                if (m_spsSize > 0)
                {
                    m_sps = msg.ReadBytes(m_spsSize);

                    // assuming that sps and pps are the same 
                    if (m_version == 1)
                    {
                        // The PPS bytes are read only to move past them; the size check follows
                        // because the second copy below takes its bytes from m_sps.
                        int ppsSize = msg.ReadByte();
                        msg.ReadBytes(ppsSize);

                        if (ppsSize > m_spsSize)
                        {
                            Logger.DLog("video frame pps size too big. Message is corrupt.");
                            return false;
                        }

                        // With an SPS of 10 bytes and a PPS of 4, the buffer is 4 + 10 + 4 + 4 =
                        // 22 bytes: a start code, the SPS, another start code, then the first 4
                        // SPS bytes.
                        int tmpSpsSize = 4 + m_spsSize + 4 + ppsSize;
                        byte[] tmpStp = new byte[tmpSpsSize];

                        Array.Copy(m_sps, 0, tmpStp, 4, m_spsSize);
                        Array.Copy(m_sps, 0, tmpStp, 4 + m_spsSize + 4, ppsSize);

                        // 0x0, 0x0, 0x0, 0x1
                        int offset = 4 + m_spsSize;

                        tmpStp[0] = tmpStp[1] = tmpStp[2] = tmpStp[offset] = tmpStp[1 + offset] = tmpStp[2 + offset] = 0x0;
                        tmpStp[3] = tmpStp[3 + offset] = 0x01;

                        m_sps = tmpStp;
                        m_spsSize = tmpSpsSize;
                    }
                }

                // For other codecs no payload is read, so the buffer keeps its previous contents
                // and size.
                if (!ReadBytes(msg))
                    return false;
            }
            else if (m_codecType == Util.MediaCodec.MC_VP8)
            {
                if (!ReadBytes(msg))
                    return false;
            }

            // If any bytes remain, 8 are skipped here, before the version-dependent fields.
            if (msg.HasMoreBytes())
            {
                //looking forward if some new fields 
                msg.ReadUInt64();
            }

            if (m_version > 2)
            {
                // Version 3 and later carry a count of 16-byte entries, which are skipped; the
                // loop stops early if the message runs out.
                int repeatTimers = msg.ReadInt32();
                if (repeatTimers > 0)
                {
                    for (int i = 0; i < repeatTimers && msg.HasMoreBytes(); i++)
                    {
                        msg.ReadInt32();
                        msg.ReadInt32();
                        msg.ReadInt32();
                        msg.ReadInt32();
                    }
                }
            }

            // The green-screen flag is optional and is read only when bytes remain.
            if (m_version >= 2 && msg.HasMoreBytes())
            {
                m_greenScreen = msg.ReadBool();
            }

            return true;
        }

        private bool ReadOldStyleMessage(ObjectMsg msg)
        {
            m_userId = msg.ReadUInt64();
            m_streamId = msg.ReadUInt16();
            // The old layout has no frame-type byte, so the key-frame flag maps to FT_K or FT_D.
            bool bKeyFrame = msg.ReadBool();
            m_codecType = (Util.MediaCodec)msg.ReadByte();
            m_width = msg.ReadUInt16();
            m_height = msg.ReadUInt16();

            //from then on, defauls for now
            m_codecType = Util.MediaCodec.MC_VP8;
            m_isBGR = false;
            m_rotation = Util.Rotation.ROTATION_0;
            m_fps = 30;

            m_frameType = (bKeyFrame) ? Util.FrameType.FT_K : Util.FrameType.FT_D;

            return ReadBytes(msg);
        }

        private bool ReadBytes(ObjectMsg msg)
        {
            // Sizes above 1,000,000 are rejected. Zero or negative sizes return false without
            // touching the buffer.
            int frameSize = msg.ReadInt32();
            if (frameSize > 1000000)
            {
                Logger.DLog("video frame size too big. Message is corrupt.");
                return false;
            }

            if (frameSize > 0)
            {
                // The buffer only grows: a 5000-byte frame allocates 6024 bytes, so later frames
                // up to 6024 bytes reuse it. Clean frees the old block first.
                if (frameSize > m_bufferAlloc)
                {
                    Clean();
                    m_bufferAlloc = frameSize + 1024;
                    m_buffer = Marshal.AllocHGlobal(m_bufferAlloc);
                }

                Debug.Assert(m_buffer != IntPtr.Zero);
                m_bufferSize = frameSize;
                Debug.Assert(m_bufferSize <= m_bufferAlloc);

                // The result reports whether the message supplied all the bytes.
                return msg.ReadBytes(m_buffer, m_bufferSize);
            }

            return false;
        }
    }
}
