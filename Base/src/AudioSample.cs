/*
 * Holds one encoded audio packet: its packet id, its encode type (ET_OPUS_VBR_16 by default) and a
 * data buffer sized to encodedSize, which stays null when that size is zero or negative.
 */
using System;

namespace Base
{
    
    public class AudioSample
    {
        public Util.EncodeType type = Util.EncodeType.ET_OPUS_VBR_16;
        public UInt32 packetid=0;
        public int encodedSize = 0;
        public byte[] data = null;

        public AudioSample(UInt32 aPacketId, int aEncodedSize, Util.EncodeType aType = Util.EncodeType.ET_OPUS_VBR_16)
        {
            packetid = aPacketId;
            encodedSize = aEncodedSize;
            type = aType;
            if (encodedSize > 0)
            {
                data = new byte[encodedSize];
            }
        }

    }
}
