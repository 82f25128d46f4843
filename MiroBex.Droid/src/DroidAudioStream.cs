/*
 * Decodes one remote user's audio packets into 16 kHz mono PCM and queues it for playback. Each
 * DecodePacket call takes the next encoded sample, either copies a 640-byte raw frame or
 * Opus-decodes it into a 320-sample direct buffer, then splits that buffer into two 320-byte
 * chunks on the decoded queue. Every third call with volume checks enabled also reports the
 * frame's mean absolute level to the owning AudioSpeaker, which is told to drop the stream when
 * Opus decoding fails.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using Android.Util;
using Java.Nio;
using Base;

namespace MiroBex.Droid
{
    /*
     * An instance of DroidAudioStream_Opus is associated with a user who is
     * speaking. It is how we decode the other user's speech.
     */
    public class DroidAudioStream : UserAudioStream, IDisposable
    {
        private OpusCodec.Decoder decoder;
        private ByteBuffer output;		//decoded pcm
        private readonly int OPUS_OK;
        private AudioSpeaker audioSpeaker;
        /// <summary>
        /// 320 samples at 16 kHz is 20 ms; stored as 16-bit values they need 640 bytes.
        /// </summary>
        private int outputSizeInSamples = 320;

        public DroidAudioStream(ulong aUserId, AudioSpeaker owner) : base(aUserId)
        {
            audioSpeaker = owner;
            decoder = new OpusCodec.Decoder();
            decoder.open(16000, 1);
            output = ByteBuffer.AllocateDirect(outputSizeInSamples * 2);
        }

        protected override void Dispose(bool disposing)
        {
            Logger.DLog(" --- protected Dispose DroidAudioStream  -----");
            if (disposing)
            {
                if (decoder != null)
                {
                    decoder.Dispose();
                    decoder = null;
                }
                if (output != null)
                {
                    output.Dispose();
                    output = null;
                }
            }
            base.Dispose(disposing);
        }

        public override bool DecodePacket(bool allowVolumeCheck)
        {
            AudioSample sample = TakeFirstEncodedSample();
            if (sample == null)
                return false;

            packetid = sample.packetid;

            // A 640-byte payload is already 320 16-bit samples, so it is copied in without
            // decoding.
            if (sample.encodedSize == 640)
            {
                Marshal.Copy(sample.data, 0, output.GetDirectBufferAddress(), sample.encodedSize);
            }
            else if (sample.type == Base.Util.EncodeType.OPUS)
            {
                // The managed array is copied to unmanaged memory for the decoder and freed right
                // after the call.
                IntPtr pSample = Marshal.AllocHGlobal(sample.data.Length);
                Marshal.Copy(sample.data, 0, pSample, sample.data.Length);
                int nSamplesDecoded = decoder.decode(pSample, sample.encodedSize, output, outputSizeInSamples, 0);
                Marshal.FreeHGlobal(pSample);
                // Anything short of a full 320-sample frame returns false without queueing; a
                // result other than OPUS_OK also removes this user's stream from the speaker.
                if (nSamplesDecoded != outputSizeInSamples)
                {
                    if (nSamplesDecoded != OPUS_OK)
                    {
                        Logger.DLog("FAILED to decode Opus Audio Packet.  Reset User Audio Stream.");
                        audioSpeaker.DelStream(userId);
                    }
                    else
                    {
                        Logger.DLog("decode returned zero samples but Opus says stream is ok");
                    }
                    return false;
                }
            }

            // Each frame is queued as two 320-byte buffers of 160 samples each: the first and
            // second halves of the 640-byte output.
            byte[] decodedData1 = new byte[320];
            IntPtr ioutput = output.GetDirectBufferAddress();
            Marshal.Copy(ioutput, decodedData1, 0, 320);
            decodedBuffers.Enqueue(decodedData1);
            byte[] decodedData2 = new byte[320];
            Marshal.Copy(ioutput + 320, decodedData2, 0, 320);
            decodedBuffers.Enqueue(decodedData2);

            // we only want to talk about volume if there is more than room noise
            if (allowVolumeCheck)
            {
                volcnt++;
                // volcnt goes 1, 2, 3 and resets at 3, so the level is measured on every third
                // packet that allows it.
                if (volcnt > 2)
                {
                    volcnt = 0;
                    output.Position(0);
                    vol = GetAverageSignalLevel(output);
                    if (vol > 0 && audioSpeaker != null)
                    {
                        audioSpeaker.OnTalkerVolume(userId, vol);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the mean absolute value of the 320 samples: for samples alternating +100 and
        /// −100 the total is 32000 and the result is 100. The worst case, 320 × 32768, still fits
        /// in an int.
        /// </summary>
        unsafe int GetAverageSignalLevel(ByteBuffer buf)
        {
            IntPtr p = buf.GetDirectBufferAddress();
            void* rawBuffer = p.ToPointer();
            int total = 0;
            const int bufferSize = 320; // we get 320 samples from opus
            short* buffer = (short*)rawBuffer;
            short* endOfBuffer = buffer + bufferSize;
            while (buffer != endOfBuffer)
            {
                if ((*buffer) < 0)
                {
                    total -= (*buffer++);
                }
                else
                {
                    total += (*buffer++);
                }
            }
            return total / bufferSize;
        }
    }
}
