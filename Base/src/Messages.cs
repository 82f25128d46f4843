/*
 * Holds the data records that the room messaging layer reads and writes: an image with its
 * metadata and payload bytes, a color for an area, and a fixed-size bitmap of flags. ImageInfo is
 * built from its metadata first and gets its payload later, either as a private copy or by taking
 * the caller's array. It writes metadata and payload to an ObjectMsg separately, each in a fixed
 * field order. VBits packs one flag per bit and finds bit n in byte n/8 at position n%8, counting
 * from the least significant end.
 */
using System;

namespace Base
{
    /// <summary>
    /// The wire format depends on the field types: SendInfo writes m_type, m_format and
    /// m_lightOrDark as single bytes and width and height as 16-bit values.
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// What m_type names; the room sends these with its theme images.
        /// </summary>
        public enum ImageType : byte
        {
            LOGO = 1,
            ROOMBACKGROUND_MOBILE = 2
        }

        public string m_imageId;
        public ulong m_timestamp;
        public byte m_type;
        public byte m_format;
        public byte m_lightOrDark;
        public ushort m_width;
        public ushort m_height;
        public string m_jsonProperties;
        public int m_len;
        public byte[] m_data;
        
        /// <summary>
        /// The object starts with no payload: m_len is 0 and m_data is null until CopyBytes or
        /// SetBytes is called. SendData on a fresh object writes only a zero count.
        /// </summary>
        public ImageInfo(string imageId, ulong timestamp, byte type, byte format, byte lightOrDark,
            ushort width, ushort height, string jsonProperties)
        {
            m_imageId = imageId;
            m_timestamp = timestamp;
            m_type = type;
            m_format = format;
            m_lightOrDark = lightOrDark;
            m_width = width;
            m_height = height;
            m_jsonProperties = jsonProperties;
            m_len = 0;
            m_data = null;
        }

        /// <summary>
        /// Allocates an array of exactly len bytes and copies the first len bytes of data into it,
        /// so later writes to the caller's buffer don't reach this object. data may be longer than
        /// len. With len zero or negative, m_data stays null and nothing is copied.
        /// </summary>
        public void CopyBytes(int len, byte[] data)
        {
            m_data = null;
            m_len = len;
            if (m_len > 0)
            {
                m_data = new byte[m_len];
                Array.Copy(data, 0, m_data, 0, len);
            }
        }

        /// <summary>
        /// Keeps a reference to data and does not copy it, so changes the caller makes to that
        /// array show up here. len is stored as given, and SendData sends that many bytes whatever
        /// data.Length is.
        /// </summary>
        public void SetBytes(int len, byte[] data)
        {
            m_data = null;
            m_len = len;
            m_data = data;
        }

        /// <summary>
        /// Writes the metadata in a fixed order that the reader must follow: room id, zero, image
        /// id, timestamp, the three single bytes, width, height, then the JSON text. The payload is
        /// left to SendData.
        /// </summary>
        public void SendInfo(ObjectMsg msg, ulong roomId)
        {
            msg.SendUInt64(roomId);
            msg.SendUInt64(0); // user Id of the sender (set by server)
            msg.SendString(m_imageId);
            msg.SendUInt64(m_timestamp);
            msg.SendByte(m_type);
            msg.SendByte(m_format);
            msg.SendByte(m_lightOrDark);
            msg.SendUInt16(m_width);
            msg.SendUInt16(m_height);
            msg.SendString(m_jsonProperties);
        }

        
        public void SendData(ObjectMsg msg)
        {
            // The count goes first as an unsigned 32-bit value, so the receiver knows how many
            // bytes follow. When m_len is zero, only the count is sent.
            msg.SendUInt32((uint) m_len);
            if (m_len > 0)
            {
                msg.SendBytes(m_data, m_len);
            }
        }
    }

    /// <summary>
    /// Plain record of one RGB color for an area id, with a light or dark mode byte. The
    /// constructor stores the five bytes exactly as given.
    /// </summary>
    public class ColorInfo
    {
        /// <summary>
        /// What m_lightOrDark holds.
        /// </summary>
        public enum ColorMode : byte
        {
            DARK = 1
        }

        public byte m_areaId;
        public byte m_lightOrDark;
        public byte m_red;
        public byte m_green;
        public byte m_blue;

        public ColorInfo(byte areaId, byte lightOrDark, byte red, byte green, byte blue)
        {
            m_areaId = areaId;
            m_lightOrDark = lightOrDark;
            m_red = red;
            m_green = green;
            m_blue = blue;
        }
    }

    public class VBits
    {
        
        /// <summary>
        /// Mask for each position 0 to 7 within a byte, least significant first. For example, bit
        /// 10 lives in byte 1 under mask 0x04.
        /// </summary>
        private byte[] ByteMask = {0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80};
	    public int bitCount;
	    public int byteCount;
	    public byte[] bitmap;

	    public VBits(int _size)
	    {
		    bitCount = _size ;
		    // Rounds up to whole bytes: 9 bits need (9+7)/8 = 2 bytes and 8 bits need 1. Any size
		    // of zero or less gives a byteCount under 1 and leaves bitmap null.
		    byteCount = (_size+7) / 8;
		    if( byteCount < 1)
		    {
			    bitmap=null;
			    return;
		    }
		    bitmap = new byte[byteCount];
	    }
	    /// <summary>
	    /// Wraps an existing array without copying it. The counts are stored as passed and are not
	    /// compared with the array's length.
	    /// </summary>
	    public VBits(byte[] aBitmap, int aBitCount, int aByteCount)
	    {
		    bitmap=aBitmap;
		    bitCount=aBitCount;
		    byteCount=aByteCount;
	    }
	    public void setBit(int bit)
	    {
		    int idx = bit >> 3;
		    int index = bit % 8;
		    bitmap[idx]|=ByteMask[index];
	    }
	    public void clearBit(int bit)
	    {
		    int idx = bit >> 3;
		    int index = bit % 8;
		    // Inverting the mask keeps every other bit of the byte. For example, clearing bit 2
		    // ANDs the byte with 0xFB.
		    bitmap[idx]&= (byte)~ByteMask[index];
	    }
	    public bool isSet(int bit)
	    {
		    int idx = bit >> 3;
		    int index = bit % 8;
		    if( (bitmap[idx]&ByteMask[index]) > 0) return true;
		    return false;
	    }

    }
}
