using System;
using System.Text;
using System.Net;
//
// Generic object messaging 
//
namespace Base
{
    /// <summary>
    /// Builds an outgoing message (header, then Send* calls, then FinishSend) or parses a received
    /// one (ReadHeader, then Read* calls in the same order they were sent). All numbers are
    /// big-endian on the wire.
    /// </summary>
    public partial class ObjectMsg
    {
        // Special characters used for header verification of received datagram
        public readonly static char[] OBJMSG_HDR_CHARS = {  '&','B','V','D','E','F','^',
                                                        'V','i','J','&','L','M','N','*',
                                                        '$','Q','R','S','T','U','V','W',
                                                        'X','Y','Z','@','v','r','o','o','m' };

        /// <summary>
        /// Layout is check byte at 0, total length at 1..4 and opcode at 5..6, so the body always
        /// starts at offset 7.
        /// </summary>
        public const int HeaderLength = 7;                  // <byte chr><uint length><ushort OpCode>
        public const uint DefaultAllocationSize = 1024;     // The default amount of space to allocate when adding more character space
        public const int MaxStringSize = 2000000;           // Strings are allocated on the heap - this makes sure we don't send large sizes

        public const int HeaderCheckBytePosition = 0;       // The character used as an readahead
        public const int HeaderMessageLengthPosition = 1;   // The length of the message including header (32-bits)
        public const int HeaderOpCodePosition = 5;          // The opcode described which class the message contains

        /// <summary>
        /// Set only when a received message was decrypted, so that reading the header again also
        /// skips the 4 extra bytes in front of the body.
        /// </summary>
        private bool m_usedCipher; // keep track of the encryption status

        /////////////////// HELPERS ////////////////////

        private static readonly long _dateTicks1601 = (new DateTime(1601, 1, 1, 0, 0, 0, 0)).Ticks;
        /// <summary>
        /// Sentinel for "no date". SendDateTime writes it as -1 and TryReadDateTime maps -1 back to
        /// it.
        /// </summary>
        public static readonly DateTime NullDate = new DateTime(2525, 1, 1);

        /////////////////// END HELPERS ////////////////////
        
        public ObjectMsg()
        {
            Reset();
        }

        public ObjectMsg(UInt16 opCode)
            : this(opCode, DefaultAllocationSize)
        {
        }

        public ObjectMsg(UInt16 opCode, UInt32 allocationSize )
        {
            _opCode = opCode;
            _allocSize = allocationSize;

            // Message is always prebuffered with Header
            SendHeader();
        }

        public ObjectMsg(byte[] sourceBuffer, int messageSize, ICipher cipher = null)
            : this(sourceBuffer, 0, messageSize, cipher)
        {
        }

        // Constructs a message object from received data (note an AppendReceivedData can also be used to build up a message)
        public ObjectMsg(byte[] sourceBuffer, int sourceIndex, int messageSize, ICipher cipher)
        {
            m_usedCipher = false;   
            
            // Too short to hold a header. The buffer stays null and the message is never Valid.
            if (messageSize < HeaderLength) return;

            // The buffer keeps 128 spare bytes past the data (1024/8), for example 2048 + 128 for
            // a 2048-byte message.
            if (messageSize > _allocSize)
            {
                _buffer = new byte[messageSize + (DefaultAllocationSize/8)];
            }
            else
            {
                _buffer = new byte[_allocSize + (DefaultAllocationSize/8)];
            }
            Array.Copy(sourceBuffer, sourceIndex, _buffer, 0, messageSize);
            _dataSize = messageSize;

            if (_dataSize > HeaderLength && cipher != null)
            {                
                // Check the message
                int newsize = cipher.DecryptData(ref this._buffer, HeaderLength, _dataSize - HeaderLength);

                // On failure the message is left undecrypted and not Valid. Nothing is thrown.
                if (newsize < 1)
                {
                    Logger.DLog("Failed to decrypt ObjectMsg.");
                    return;
                }
                
                m_usedCipher = true;

                // Counts the 4 bytes that were reserved ahead of the body when encrypting, as in
                // FinishSend(ICipher).
                _dataSize = HeaderLength + newsize + 4;
            }


            // Make sure heeder is structured ok
            if (ReadHeader() == ReadHeaderStatus.Success)
            {
                // Skips the 4 reserved bytes so that the first Read* after construction returns
                // the first sent value.
                if (m_usedCipher)
                {
                    // This will be the 4 bytes which were extra in the message
                    // for the block Id and the size
                    ReadInt32();
                }

                
                // Check for message overflow
                if (_dataSize > MessageLength)
                {
                    Logger.DLog("ObjectMsg. Failed. Bad message length");
                    throw new InvalidOperationException("More data was given then the message has.");
                }

                // Message is complete if datasize is same as the message length set in the header
                if (_dataSize == MessageLength)
                    _buildState = BuildState.MessageComplete;
            }
            else
            {
                Logger.DLog("ObjectMsg. Failed to ReadHeader");
            }
                
        }
        
        public bool Valid
        {
            get { return _buildState == BuildState.MessageComplete; }
        }

        public UInt16 OpCode
        {
            get { return _opCode; }
            set
            {
                if (_buildState == BuildState.NoHeader)
                {
                    _opCode = value;
                    return;
                }
                throw new InvalidOperationException("Cannot set OpCode - header has already been written.");
            }
        }

        /// <summary>
        /// Prefers the length read from the header. Before that it reports the bytes held so far,
        /// or 0 when less than a header is held.
        /// </summary>
        public int MessageLength
        {
            get
            {
                // since a message can be read at any state
                // in progess we need to check to see if we
                // have read a header before

                if (_messageLength > 0)
                    return _messageLength;

                if (_dataSize < HeaderLength)
                    return 0;

                return _dataSize;
            }
        }

        public int MessageBodyLength
        {
            get
            {
                if (MessageLength > HeaderLength)
                    return MessageLength - HeaderLength;
                return 0;
            }
        }

        public UInt32 AllocationSize
        {
            get { return _allocSize; }
            set { _allocSize = value; }
        }

        public int RemainingMessageSize
        {
            get { return (_dataSize - _readPos); }
        }

        public string ToBase64()
        {
            if (!Valid)
                throw new InvalidOperationException("Message is not in a valid state");
            return Convert.ToBase64String(_buffer, 0, _dataSize);
        }

        public static ObjectMsg FromBase64(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            return new ObjectMsg(bytes, bytes.Length);
        }

        /// <summary>
        /// Returns the internal buffer itself, which is usually longer than len. Only the first len
        /// bytes are message data.
        /// </summary>
        public byte[] ToByteArray(out int len)
        {            
            len = _dataSize;
            return _buffer;
        }

        /// <summary>
        /// Received data builds up a message only while it is in the NoHeader state. Each call
        /// re-parses the header from offset 0.
        /// </summary>
        public void AppendReceivedData(byte[] sourceBuffer, int bufferLen)
        {
            AppendReceivedData(sourceBuffer, 0, bufferLen);
        }

        // AppendDate will append the buffer to the current datagram 
        // that is being built targeted by source. Once all of the data has
        // been added you can call Valid() to see if all of the sections
        // have been recived and if so the datagram will be fully formed.
        // If more data is sent than the size of the datagram it is targeted to
        // it will cause an expection.
        public void AppendReceivedData(byte[] sourceBuffer, int bufferIndex, int bufferLen)
        {

            // Message should not have been set as valid yet because not all of the 
            // data has been added to the message
            if (_buildState == BuildState.MessageComplete)
            {
                throw new InvalidOperationException("Message is already complete - no more data needed or can be added until Reset() is called.");
            }
            if (_buildState != BuildState.NoHeader)
            {
                throw new InvalidOperationException("Cannot append message data once Header has been built. Use the Send methods (e.g. SendUInt16) to complete message.");
            }
            if (_buffer == null)
            {
                if (_allocSize > bufferLen)
                    _buffer = new byte[(int)_allocSize];
                else
                    _buffer = new byte[bufferLen];
                _readPos = 0;   // we were resuing a buffer
                _dataSize = 0;  // and reset the size of how much data that 
            }

            // Resize the array if it needs to be resized to fit the data
            if ((_buffer.Length - _dataSize) < bufferLen)
            {
                byte[] newBuffer;

                // Grows by at least _allocSize, or exactly enough when a single chunk is larger
                // than that.
                if (_dataSize + bufferLen > (_buffer.Length + _allocSize))
                    newBuffer = new byte[_dataSize + bufferLen];
                else
                    newBuffer = new byte[_buffer.Length + _allocSize];

                Array.Copy(_buffer, 0, newBuffer, 0, _dataSize);
                _buffer = newBuffer;
            }
            // Appends data to the end
            Array.Copy(sourceBuffer, bufferIndex, _buffer, _dataSize, bufferLen);
            _dataSize += bufferLen;

            //Check for complete header
            if (this.ReadHeader() == ReadHeaderStatus.Success)
            {
                // Check for message overflow
                if (_dataSize > MessageLength)
                    throw new InvalidOperationException("More data was given then the message has.");
                // Message is complete if datasize is same as the message length set in the header
                if (_dataSize == MessageLength)
                    _buildState = BuildState.MessageComplete;
            }            
        }
        
        // Send UInt64 is private and not supported for locked rooms without ciphers
        // when used by TCP or UDP clients or servers.
        private void SendUInt64(byte[] buffer, int pos, ulong sendValue)
        {
            // Writes big-endian at an absolute position in any buffer. It is used to put the room
            // id and user id in front of the header.
            _tempBuffer[0] = (byte)(sendValue >> 56);
            _tempBuffer[1] = (byte)((sendValue >> 48) & 0xff);
            _tempBuffer[2] = (byte)((sendValue >> 40) & 0xff);
            _tempBuffer[3] = (byte)((sendValue >> 32) & 0xff);
            _tempBuffer[4] = (byte)((sendValue >> 24) & 0xff);
            _tempBuffer[5] = (byte)((sendValue >> 16) & 0xff);
            _tempBuffer[6] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[7] = (byte)(sendValue & 0xff);
            Array.Copy(_tempBuffer, 0, buffer, pos, 8);
        }

        // Writes header and data size out
        // This must be called before the Datagram can be sent        
        public bool IsFinished()
        {
            return (_buildState == BuildState.MessageComplete);
        }

        /// <summary>
        /// The check byte and length are written last because they depend on the final size. Send*
        /// calls are rejected after this.
        /// </summary>
        public void FinishSend()
        {
            if (_buildState != BuildState.HaveHeader)
                throw new InvalidOperationException("Cannot call FinishSend. Message header has not yet been built.");
            _buffer[HeaderCheckBytePosition] = GetCheckByte(this.OpCode, _dataSize);            
            SendUInt32ToBuffer((UInt32)_dataSize, _buffer, HeaderMessageLengthPosition);                  
            _buildState = BuildState.MessageComplete;            
        }

        // Used to send an array of bytes
        // Had to implement a seperate variable called m_usedCipher to check if the cipher was ever used this time around        
        public void FinishSend(ICipher cipher)
        {
            if (_buildState != BuildState.HaveHeader)
                throw new InvalidOperationException("Cannot call FinishSend. Message header has not yet been built.");

            // Check the message            
            if (_dataSize > HeaderLength && cipher != null)
            {
                // Due to the encryption the data being encrypted needs 64 bits extra room up front
                // for encryption storage 32 bits for cipher id, 32 bits for block size
                byte[] buf = new byte[_dataSize + 8];
                Array.Copy(this._buffer, 0, buf, 0, HeaderLength);
                
                // Move the actual end of the buffer down to make room for the storage things
                Array.Copy(this._buffer, HeaderLength, buf, HeaderLength + 4, _dataSize - HeaderLength);

                int len = cipher.EncryptData(ref buf, HeaderLength, _dataSize - HeaderLength + 4);
                
                // On failure the state stays HaveHeader, so FinishSend can be tried again.
                if (len < 1)
                {                    
                    Logger.DLog("Failed to encrypt datagram");
                    return;
                }
                // Reset Buffers
                _buffer = null;
                _buffer = buf;
                // The header length covers the header plus the cipher output, and that is what is sent.
                _dataSize = (HeaderLength + len);
                _buffer[HeaderCheckBytePosition] = GetCheckByte(this.OpCode, _dataSize);
                SendUInt32ToBuffer((UInt32)_dataSize, _buffer, HeaderMessageLengthPosition);

                _buildState = BuildState.MessageComplete;

                return;                
            }
            
            FinishSend();
        }

        // Over-ride for locked UDP connections to send room id & user id which will
        // add additional keys to the start of the buffer up to block len
        public void FinishSend(ICipher cipher, UInt64 roomId, UInt64 userId)
        {
            if (_buildState != BuildState.HaveHeader)
                throw new InvalidOperationException("Cannot call FinishSend. Message header has not yet been built.");

            
            // Check the message
            if (_dataSize > HeaderLength && cipher != null)
            {
                // Layout: 8-byte room id, 8-byte user id, then the header, then 4 reserved bytes,
                // then the body. Encryption starts at offset 23.
                byte[] buf = new byte[_dataSize + 16 + 8];
                SendUInt64(buf, 0, roomId);
                SendUInt64(buf, 8, userId);

                Array.Copy(this._buffer, 0, buf, 16, HeaderLength);
                Array.Copy(this._buffer, ObjectMsg.HeaderLength, buf, 16 + ObjectMsg.HeaderLength + 4, _dataSize - ObjectMsg.HeaderLength);

                int len = cipher.EncryptData(ref buf, ObjectMsg.HeaderLength + 16, _dataSize - HeaderLength + 4);
                
                if (len < 1)
                {                    
                    Logger.DLog("Failed to encrypt datagram");
                    return;
                }
                // Reset Buffers
                _buffer = null;
                _buffer = buf;
                _dataSize = (ObjectMsg.HeaderLength + len);
                // The header now sits at offset 16, so the check byte and length are written 16
                // bytes further in.
                _buffer[16 + HeaderCheckBytePosition] = GetCheckByte(this.OpCode, _dataSize);
                SendUInt32ToBuffer((UInt32)_dataSize, _buffer, 16 + HeaderMessageLengthPosition);

                // The 16-byte id prefix is counted in the bytes to send but not in the header
                // length.
                _dataSize = (ObjectMsg.HeaderLength + 16 + len);
                _buildState = BuildState.MessageComplete;

                return;                
            }

            // Send without a cipher
            FinishSend();

            // Ok.. Not sure alloc buffer again is safest thing to do once a finishsend is issued                        
            byte[] newBufWithUserID = new byte[16 + _dataSize];
            SendUInt64(newBufWithUserID, 0, roomId);
            SendUInt64(newBufWithUserID, 8, userId);
            Array.Copy(_buffer, 0, newBufWithUserID, 16, _dataSize);
            //Reset Buffers
            _buffer = null;            
            _buffer = newBufWithUserID;
            _dataSize += 16;
            _buildState = BuildState.MessageComplete;
            
        }

        // Removes all data and expects that a new header will be created before datgram can be used
        public void Reset()
        {
            // The buffer is kept for reuse. Only the counters and states go back to their starting
            // values.
            _buildState = BuildState.NoHeader;                                    
            
            _messageLength = 0;
            _opCode = 0;

            _dataSize = 0;
            _readState = ReadState.HeaderNotRead;
            _dataSize = 0;
            _readPos = 0;
        }

        public enum ReadHeaderStatus { Success, HeaderIncomplete, InvalidFormat };

        // This static function is used by the Net Server to do a quick read
        // header read that is used to parse don't need to
        // reconstitue the message use ObjectMsg
        public static ReadHeaderStatus ReadHeader(byte[] buffer, int startPos)
        {
            ReadHeaderStatus status = ReadHeaderStatus.Success;

            int hdrLength = ReadInt32FromBuffer(buffer, startPos + HeaderMessageLengthPosition);
            ushort hdrOpCode = (ushort)ReadInt16FromBuffer(buffer, startPos + HeaderOpCodePosition);

            // The check byte is indexed at HeaderCheckBytePosition + startPos, so it is read
            // relative to startPos like the other header fields.
            if (buffer[HeaderCheckBytePosition + startPos] != GetCheckByte(hdrOpCode, hdrLength))
            {
                status = ReadHeaderStatus.InvalidFormat;
            }

            return status;
        }

        /// <summary>
        /// Moves the read position back to the first body value, skipping the 4 reserved bytes when
        /// the message was decrypted.
        /// </summary>
        public void Rewind()
        {
            ReadHeader();
            if (m_usedCipher)
            {                
                ReadInt32();
            }
        }

        // Use to read the header for building complete messages with class

        public ReadHeaderStatus ReadHeader()
        {
            ReadHeaderStatus status = ReadHeaderStatus.Success;

            // Reset position to start - in case this was read already
            // Is now reparsed from the start of the buffer to look for valid header
            _readPos = 0;
            // ReadingHeader lets CanReadBytes allow the header reads before the header has been
            // accepted.
            _readState = ReadState.ReadingHeader;

            if (CanReadBytes(HeaderLength) == false)
            {
                status = ReadHeaderStatus.HeaderIncomplete;
            }
            else
            {                
                byte checkByte = this.ReadByte();
                
                _messageLength = (int)this.ReadUInt32();                

                if (status == ReadHeaderStatus.Success)
                {
                    _opCode = (UInt16)this.ReadUInt16();                    

                    if (checkByte != GetCheckByte(_opCode, (int)_messageLength))
                    {
                        status = ReadHeaderStatus.InvalidFormat;
                    }
                }
            }                            

            if (status == ReadHeaderStatus.Success)
            {
                _readState = ReadState.HeaderRead;
            }
            else
            {                
                // Any failure leaves the message unreadable. CanReadBytes returns false until a
                // header parses.
                _readPos = 0;
                _readState = ReadState.HeaderNotRead;
            }

            return status;
        }

        // returns the byte to place in the header
        private static byte GetCheckByte(UInt16 opCode, int messageLength)
        {
            // Uses the low 5 bits of length times opcode to pick one of the 32 table characters.
            // For example, length 10 with opcode 3 gives 30, the 31st entry.
            return (byte)OBJMSG_HDR_CHARS[((int)messageLength * (int)opCode) & 31];
        }

        public void SendHeader()
        {

            if (_buildState != BuildState.NoHeader)
                throw new InvalidOperationException("Header has already been built.");

            _buildState = BuildState.BuildingHeader;

            // Placeholders. FinishSend overwrites the check byte and the length in place once the
            // size is known.
            SendByte(0);        // _checkByte contains the check byte when finsihsend is called
            SendUInt32(0);
            SendUInt16(this._opCode);
            
            _buildState = BuildState.HaveHeader;
        }

        public void SendHeader(UInt16 opCode)
        {
            this._opCode = opCode;
            SendHeader();            
        }



        // This must return ulong on read because there is no way to cast
        public void SendUInt64(UInt64 sendValue)
        {
            _tempBuffer[0] = (byte)(sendValue >> 56);
            _tempBuffer[1] = (byte)((sendValue >> 48) & 0xff);
            _tempBuffer[2] = (byte)((sendValue >> 40) & 0xff);
            _tempBuffer[3] = (byte)((sendValue >> 32) & 0xff);
            _tempBuffer[4] = (byte)((sendValue >> 24) & 0xff);
            _tempBuffer[5] = (byte)((sendValue >> 16) & 0xff);
            _tempBuffer[6] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[7] = (byte)(sendValue & 0xff);
            SendBytes(_tempBuffer, 8);
        }

        // This must return ulong on read because there is no way to cast
        public bool TryReadUInt64(out UInt64 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(8) == false)
            {
                return false;
            }
            // BitConverter reads in host order and NetworkToHostOrder turns the big-endian wire
            // bytes into the host value.
            valueRead = (UInt64)IPAddress.NetworkToHostOrder((Int64)System.BitConverter.ToUInt64(_buffer, _readPos));
            _readPos += 8; // 8 is length of UInt64
            return true;
        }

        public UInt64 ReadUInt64()
        {
            UInt64 valueRead;
            if (TryReadUInt64(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendInt64(Int64 sendValue)
        {
            _tempBuffer[0] = (byte)(sendValue >> 56);
            _tempBuffer[1] = (byte)((sendValue >> 48) & 0xff);
            _tempBuffer[2] = (byte)((sendValue >> 40) & 0xff);
            _tempBuffer[3] = (byte)((sendValue >> 32) & 0xff);
            _tempBuffer[4] = (byte)((sendValue >> 24) & 0xff);
            _tempBuffer[5] = (byte)((sendValue >> 16) & 0xff);
            _tempBuffer[6] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[7] = (byte)(sendValue & 0xff);
            SendBytes(_tempBuffer, 8);
        }

        public bool TryReadInt64(out Int64 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(8) == false)
                return false;
            valueRead = IPAddress.NetworkToHostOrder(BitConverter.ToInt64(_buffer, _readPos));
            _readPos += 8; // 8 is length of Int64
            return true;
        }

        public Int64 ReadInt64()
        {
            Int64 valueRead;
            if (TryReadInt64(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        private static void SendUInt32ToBuffer(UInt32 uint32Value, byte[] buffer, int bufferPos)
        {
            buffer[bufferPos] = (byte)((uint32Value >> 24) & 0xff);
            buffer[bufferPos+1] = (byte)((uint32Value >> 16) & 0xff);
            buffer[bufferPos+2] = (byte)((uint32Value >> 8) & 0xff);            
            buffer[bufferPos+3] = (byte)(uint32Value & 0xff);
        }

        public void SendUInt32(UInt32 sendValue)
        {            
            SendUInt32ToBuffer(sendValue, _tempBuffer, 0);
            SendBytes(_tempBuffer, 4);
        }

        public bool TryReadUInt32(out UInt32 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(4) == false)
            {
                return false;
            }
            valueRead = (UInt32)IPAddress.NetworkToHostOrder((Int32)System.BitConverter.ToUInt32(_buffer, _readPos));
            _readPos += 4; // 4 is length of UInt32
            return true;
        }

        public UInt32 ReadUInt32()
        {
            UInt32 valueRead;
            if (TryReadUInt32(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendInt32(Int32 sendValue)
        {
            _tempBuffer[0] = (byte)((sendValue >> 24) & 0xff);
            _tempBuffer[1] = (byte)((sendValue >> 16) & 0xff);
            _tempBuffer[2] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[3] = (byte)(sendValue & 0xff);
            SendBytes(_tempBuffer, 4);
        }

        public bool TryReadInt32(out Int32 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(4) == false)
            {                
                return false;
            }
            valueRead = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(_buffer, _readPos));
            _readPos += 4; // 4 is length of Int32
            return true;
        }

        public Int32 ReadInt32()
        {
            Int32 valueRead;
            if (TryReadInt32(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        // Used internally to read header
        public static Int32 ReadInt32FromBuffer(byte[] buffer, int startPos)
        {
            return IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, startPos));            
        }


        public void SendUInt16(UInt16 sendValue)
        {
            _tempBuffer[0] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[1] = (byte)(sendValue & 0xff);
            SendBytes(_tempBuffer, 2);
        }

        public bool TryReadUInt16(out UInt16 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(2) == false)
                return false;
            valueRead = (UInt16)IPAddress.NetworkToHostOrder((Int16)System.BitConverter.ToUInt16(_buffer, _readPos));
            _readPos += 2; // 2 is the length od the UInt16
            return true;
        }

        public UInt16 ReadUInt16()
        {
            UInt16 valueRead;
            if (TryReadUInt16(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendInt16(Int16 sendValue)
        {
            _tempBuffer[0] = (byte)((sendValue >> 8) & 0xff);
            _tempBuffer[1] = (byte)(sendValue & 0xff);
            SendBytes(_tempBuffer, 2);
        }

        public bool TryReadInt16(out Int16 valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(2) == false)
                return false;
            valueRead = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(_buffer, _readPos));
            _readPos += 2; // 2 is the length of the Int16
            return true;
        }

        public Int16 ReadInt16()
        {
            Int16 valueRead;
            if (TryReadInt16(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        // Used for internal header read
        public static Int16 ReadInt16FromBuffer(byte[] buffer, int startPos)
        {
            return IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(buffer, startPos));
        }

        public void SendBool(bool sendValue)
        {            
            _tempBuffer[0] = (byte)(sendValue == true ? 1 : 0);
            SendBytes(_tempBuffer, 1);
        }

        public bool ReadBool()
        {
            if (CanReadBytes(1) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            bool valueRead = (bool)BitConverter.ToBoolean(_buffer, _readPos);
            _readPos += 1; // 1 = length of byte/bool
            return valueRead;
        }

        public void SendSingle(float sendValue)
        {
            throw new NotImplementedException("Not Implemented");
        }

        public bool TryReadSingle(out float valueRead)
        {
            valueRead = 0;
            throw new NotImplementedException("Not Implemented");
        }

        public float ReadSingle()
        {
            float valueRead;
            if (TryReadSingle(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        // Exposes Int64 as double w/6 digit precision after zero
        public void SendDouble(double sendValue)
        {
            Int64 preConvert = (Int64)(sendValue * 1000000);
            SendInt64(preConvert);
        }

        public double ReadDouble()
        {            
            return (double)(ReadInt64() / 1000000.0);
        }

        public void SendLine(byte[] lineValue)
        {
            throw new NotImplementedException("Not Implemented");
        }

        public bool TryReadLine(out byte[] lineValue)
        {
            lineValue = null;
            throw new NotImplementedException("Not Implemented");
        }

        public byte[] ReadLine()
        {
            byte[] valueRead;
            if (TryReadLine(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        // Sends a 8-bit char as 7-bit char
        public void SendChar8(byte char8Value)
        {
            throw new NotImplementedException("Not Implemented");
        }

        // Reads a 7-bit char that has been sent as a 8-bit char
        public bool TryReadChar8(out byte valueRead)
        {
            valueRead = 0;
            throw new NotImplementedException("Not Implemented");
        }

        public byte ReadChar8()
        {
            byte valueRead;
            if (TryReadChar8(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendByte(byte sendValue)
        {
            _tempBuffer[0] = sendValue;
            SendBytes(_tempBuffer, 1);
        }

        public bool TryReadByte(out byte valueRead)
        {
            valueRead = 0;
            if (CanReadBytes(1) == false)
                return false;
            valueRead = _buffer[_readPos];
            _readPos += 1;
            return true;
        }

        public byte ReadByte()
        {
            byte valueRead;
            if (TryReadByte(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendString(string sendValue)
        {
            if (sendValue == null)
                sendValue = string.Empty;
            // The limit counts UTF-16 chars, not encoded bytes. The UTF-8 byte count can be up to
            // three times larger.
            if (sendValue.Length > MaxStringSize)
                throw new ArgumentException("String has too many characters to send.", "sendValue");

            int strLen = Encoding.UTF8.GetByteCount(sendValue);

            // Strings are a 4-byte UTF-8 byte count followed by the bytes. A null string is sent
            // as length 0.
            SendUInt32((uint)strLen);
            
            PrepareBufferForWrite(strLen);
            
            // returns number of bytes written
            strLen = Encoding.UTF8.GetBytes(sendValue, 0, sendValue.Length, _buffer, _dataSize);
            _dataSize += strLen;
        }

        public bool TryReadString(out string valueRead)
        {
            valueRead = null;
            
            uint strLen;
            if (TryReadUInt32(out strLen) == false)
                return false;

            // valueRead may be cases where strLen is 0 and valueRead becomes empty string
            if (CanReadBytes((int)strLen) == false)
                return false;
            // CanReadBytes will always be true if strlen is 0
            valueRead = Encoding.UTF8.GetString(_buffer, _readPos, (int)strLen);
            _readPos += (int)strLen;
            return true;
        }

        /// <summary>
        /// Any failure, including a truncated length, gives "" instead of throwing. The read
        /// position may still have moved past the length.
        /// </summary>
        public string ReadString()
        {
            string valueRead;
            if (TryReadString(out valueRead) == false)
                valueRead = ""; // Sometimes a string is empty - and can't be confirmed as such
                //  by the server - this will make sure it is confirmed as empty in this case so
                //  that the client can continue to read the next time.
            return valueRead;
        }



        // Sends DateTime raw ticks
        public void SendDateTime(DateTime dateTime)
        {

            // We have a special case a value of 2525-01-01 should be 
            // interpreted by us as a "null" value, which we will store
            // as -1L.        
            if (dateTime == NullDate)
            {
                SendInt64(-1);
                return;
            }

            // Because SQL Server doesn't support the same date range as .NET (1/1/0001 - 12/31/9999)
            // we subtract the Jan 1, 1601 ticks from all values sent.

            SendInt64(dateTime.Ticks - _dateTicks1601);            
        }

        public bool TryReadDateTime(out DateTime valueRead)
        {
            valueRead = DateTime.MinValue;
            long value;
            
            bool result = TryReadInt64(out value);
            
            if (result == true)
                // We have a special case a value of -1 should be 
                // interpreted by us as a "null" value, which should be 
                // 2525-01-01

                if (value == -1 )
                    valueRead = NullDate;
                else
                    valueRead = new DateTime(value + _dateTicks1601);

            return result;
        }

        public DateTime ReadDateTime()
        {
            DateTime valueRead;
            if (TryReadDateTime(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        // Guid//
        public void SendGuid(Guid guid)
        {
            UInt32 v1;
            UInt16 v2, v3;
            byte[] v4;
            GuidToValues(guid, out v1, out v2, out v3, out v4);

            SendUInt32(v1);
            SendUInt16(v2);
            SendUInt16(v3);
            SendBytes(v4, 8);
        }

        /// <summary>
        /// Splits the canonical "D" text form, xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, so the wire
        /// order matches the text order. The Guid constructor on read reverses this.
        /// </summary>
        private static void GuidToValues(Guid guid, out UInt32 v1, out UInt16 v2, out UInt16 v3, out byte[] v4)
        {
            string str = guid.ToString();

            v1 = UInt32.Parse(str.Substring(0, 8), System.Globalization.NumberStyles.HexNumber);
            v2 = UInt16.Parse(str.Substring(9, 4), System.Globalization.NumberStyles.HexNumber);
            v3 = UInt16.Parse(str.Substring(14, 4), System.Globalization.NumberStyles.HexNumber);
            v4 = new byte[8];

            v4[0] = byte.Parse(str.Substring(19, 2), System.Globalization.NumberStyles.HexNumber);
            v4[1] = byte.Parse(str.Substring(21, 2), System.Globalization.NumberStyles.HexNumber);

            // For ix from 2 to 7 the offsets are 24, 26 and so on up to 34, which skips the hyphen
            // at 23.
            for (int ix = 2; ix < 8; ix++)
                v4[ix] = byte.Parse(str.Substring(20 + (ix * 2), 2), System.Globalization.NumberStyles.HexNumber);
        }

        // Reads
        public bool TryReadGuid(out Guid valueRead)
        {
            
            valueRead = Guid.Empty;

            UInt32 v1;
            UInt16 v2 = 0, v3 = 0;
            byte[] v4 = null;
            bool result = TryReadUInt32(out v1);
            if (result == true) result = TryReadUInt16(out v2);
            if (result == true) result = TryReadUInt16(out v3);
            if (result == true) result = TryReadBytes(8, out v4);
            
            if (result == true)
                valueRead = new Guid((Int32)v1, (Int16)v2, (Int16)v3, v4);
            
            return result;
        }

        public Guid ReadGuid()
        {
            Guid valueRead;
            if (TryReadGuid(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendIPAddress(IPAddress ipAddr)
        {
            if (ipAddr == null)
                throw new ArgumentException("IPAddress cannot be null", "omIPAddress");

            // IP Version of IPAddress is always Version4 for public facing IP 
            // we only support IPV4 internet IP addrs
            byte ipv = 0;

            SendByte(ipv);

            byte[] addrBytes = ipAddr.GetAddressBytes();
            SendBytes(addrBytes, addrBytes.Length);
        }

        public bool TryReadIPAddress(out IPAddress valueRead)
        {
            valueRead = null;
            byte ipv;

            if (TryReadByte(out ipv) == false)
                return false;

            int numBytes = 4;
            
            byte[] addrBytes;
            if (TryReadBytes(numBytes, out addrBytes) == false)
                return false;
            valueRead = new IPAddress(addrBytes);
            return true;
        }

        public IPAddress ReadIPAddress()
        {
            IPAddress valueRead;
            if (TryReadIPAddress(out valueRead) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");
            return valueRead;
        }

        public void SendBytes(IntPtr unmanagedData, int size)
        {
            PrepareBufferForWrite(size);
            System.Runtime.InteropServices.Marshal.Copy(unmanagedData, _buffer, _dataSize, size);
            _dataSize += size;
        }

        public void SendBytes(byte[] buffer, int size)
        {
            if (buffer == null)
                return;
            // An empty or null array writes nothing even when size is nonzero.
            if (buffer.Length < 1)
                return;
            PrepareBufferForWrite(size);
            Array.Copy(buffer, 0, _buffer, _dataSize, size);
            _dataSize += size;                    
        }

        // This one is not currently use, but may be useful for buffer overruns
        public void SendBytes(byte[] buffer, int startPos, int size)
        {
            PrepareBufferForWrite(size);
            Array.Copy(buffer, startPos, _buffer, _dataSize, size);
            _dataSize += size;
        }

        // Uses sourceObjMsg to send bytes to the end of the current message being built
        // Both objmsg are quickly synchronized up when this is called
        public void SendBytes(ObjectMsg sourceMsg, int size)
        {
            PrepareBufferForWrite(size);

            if (sourceMsg.CanReadBytes(size) == false)
                throw new InvalidOperationException("Not enough room left in buffer for Read.");

            Array.Copy(sourceMsg._buffer, sourceMsg._readPos, _buffer, _dataSize, size);

            // Update both readers
            sourceMsg._readPos += size;
            _dataSize += size;
        }

        public byte[] ReadBytes(int size)
        {
            byte[] buffer;            
            if (TryReadBytes(size, out buffer) == false)
            {
                Logger.DLog("*** ObjectMsg Error: Can't read anymore. _readPos{0} _dataSize{1}, size{2}", _readPos, _dataSize, size);
                throw new InvalidOperationException("Not enough room left in buffer for Read.");                
            }
            return buffer;
        }
        
        public bool ReadBytes(IntPtr unmanagedData, int size)
        {
            if (CanReadBytes(size) == false)
                return false;

            System.Runtime.InteropServices.Marshal.Copy(_buffer, _readPos, unmanagedData, size);
            _readPos += size;

            return true;
        }

        public bool TryReadBytes(int size, out byte[] buffer)
        {
            buffer = null;
            if (CanReadBytes(size) == false)
                return false;
            buffer = new byte[size];
            Array.Copy(_buffer, _readPos, buffer, 0, size);

            _readPos += size;
            return true;
        }

        // Moves the current read position of the message, use with caution or you may not know what you are reading
        public bool TryMovePosition(uint byteCount)
        {
            // A negative count after the cast to int is rejected by CanReadBytes.
            if (CanReadBytes((int)byteCount) == false)
                return false;
            _readPos = _readPos + (int)byteCount;
            return true;
        }

        // Assures that the buffer is big enough to receive data
        private void PrepareBufferForWrite(int size)
        {
            // Throws an exception if state not correct
            if (_buildState != BuildState.BuildingHeader && _buildState != BuildState.HaveHeader)
                throw new InvalidOperationException("Cannot send message contents before sending Header or after calling FinishSend.");

            if (_buffer == null)
                _buffer = new byte[_allocSize];

            if ((_buffer.Length - _dataSize) < size)
            {
                byte[] newBuffer;
                // Grows by at least _allocSize, or exactly enough for one large write.
                if ((_buffer.Length + _allocSize) < (_dataSize + size))
                    newBuffer = new byte[_dataSize + size];
                else
                    newBuffer = new byte[_buffer.Length + _allocSize];

                Array.Copy(_buffer, 0, newBuffer, 0, _dataSize);
                _buffer = newBuffer;
            }           
        }

        public bool HasMoreBytes()
        {
            return _readPos < _dataSize;
        }

        // Just used to check array bounds exception errors
        public bool CanReadBytes(int size)
        {
            // No reads are allowed before ReadHeader has at least started, so a message being
            // built cannot be read.
            if (_readState == ReadState.HeaderNotRead)
                return false;
            if (size < 0)
                return false;
            return (size <= (_dataSize - _readPos));
        }


        private ushort _opCode;

        private enum BuildState { NoHeader, BuildingHeader, HaveHeader, MessageComplete };
        private enum ReadState { HeaderNotRead, ReadingHeader, HeaderRead };
                
        // Meta Messaging Fields                       
        private byte[] _buffer;       // Buffer
        private UInt32 _allocSize = DefaultAllocationSize; // Allocation size        
        private readonly byte[] _tempBuffer = new byte[20];
        private int _dataSize;  // Current size of datagram

        
        private int _messageLength;  // When this is set from the header - always holds the total size of the message but may not be the actual size in the buffer
        private int _readPos;	// CurrentPos for reading

        private BuildState _buildState; // For building messages
        private ReadState _readState;
    }    
}
