/*
 * Keeps one user's incoming encoded audio packets ordered by packet id and hands them to a decode
 * step, while tracking the highest accepted id to count lost packets. AddEncodedBuffer filters
 * late or duplicate packets, stores a copy, sorts the backlog and then runs CheckBacklog, which
 * calls the virtual DecodePacket to drain samples from the front through TakeFirstEncodedSample.
 * Decoded output is read from a concurrent queue through TakeFirstDecodedSample.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    public class UserAudioStream : IDisposable
    {
        private List<AudioSample> encodedBuffers = null;
        public System.Collections.Concurrent.ConcurrentQueue<byte[]> decodedBuffers = null;

        public ulong userId;
        public bool receivedEndOfSentence;
        /// <summary>
        /// Highest packet id accepted so far; zero means no packet has been accepted yet, which
        /// AddEncodedBuffer uses to seed the counter from the first packet.
        /// </summary>
        public uint packetid;

        public int delayCnt = 4;

        public int volcnt, vol;

        public UserAudioStream(ulong aUserId)
        {
            userId = aUserId;
            encodedBuffers = new List<AudioSample>();
            decodedBuffers = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
        }

        private void ClearPackets()
        {
            encodedBuffers.Clear();
        }

        /// <summary>
        /// Add Audio Sample from the network
        /// </summary>
        /// <param name="aRoomId"></param>
        /// <param name="aPaketId"></param>
        /// <param name="aType"></param>
        /// <param name="data"></param>
        /// <param name="len"></param>
        /// <returns>Number of lost packages</returns>
        public ulong AddEncodedBuffer(ulong aRoomId, uint aPaketId, Util.EncodeType aType, byte[] data, int len)
        {
            ulong lost = 0;

            if (len < 1)
                return lost;

            receivedEndOfSentence = false;

            // Seeding with one below the first id makes the first packet report no loss: a first
            // id of 100 sets packetid to 99, giving 100 - 99 - 1 = 0 lost.
            if (packetid == 0)
            {
                if (aPaketId > 0)
                    packetid = aPaketId - 1;
            }

            // For users with an id above 1, a packet id at or below the last accepted one is
            // treated as already handled; falling more than 300 below it resets the counter and
            // backlog so the next packet reseeds them.
            if (aPaketId <= packetid && userId > 1)
            {
                int dif = (int)(packetid - aPaketId);

                if (Math.Abs(dif) > 300)
                {
                    Logger.DLog("audio packet count too far off[{0}]. rcv {1} cur {2} . Reset users audio stream.", dif, packetid, aPaketId);

                    packetid = 0;
                    ClearPackets();
                }

                // packet exists
                return lost;
            }

            if (userId > 1 && HavePacket(aPaketId))
                return lost;

            // Counts the ids skipped since the last accepted one: after 100, receiving 103 reports
            // 2 lost.
            lost = aPaketId - packetid - 1UL;

            // enqueue residual
            AudioSample residual = new AudioSample(aPaketId, len, Util.EncodeType.ET_OPUS_VBR_16);
            // Copies only the first len bytes into the sample's own buffer.
            Array.Copy(data, residual.data, len);

            // backlog
            encodedBuffers.Add(residual);
            // Keeps the backlog in ascending id order so TakeFirstEncodedSample yields the lowest
            // id first.
            encodedBuffers.Sort(delegate (AudioSample x, AudioSample y)
            {
                return x.packetid.CompareTo(y.packetid);
            }
            );
            packetid = aPaketId;

            CheckBacklog();

            return lost;
        }

        /// <summary>
        /// The base version only discards the front sample and returns false, so the loop in
        /// CheckBacklog stops after one call unless an override returns true.
        /// </summary>
        public virtual bool DecodePacket(bool allowVolumeCheck)
        {
            TakeFirstEncodedSample();

            return false;
        }

        public bool HavePacket(uint aPacketId)
        {
            for (int ix = 0; ix < encodedBuffers.Count; ix++)
            {
                if (encodedBuffers[ix].packetid == aPacketId)
                    return true;
            }
            return false;
        }
        public void CheckBacklog()
        {
            // More than 50 waiting samples drops the whole backlog rather than decoding it.
            if (encodedBuffers.Count > 50)
                encodedBuffers.Clear();

            while (encodedBuffers.Count > 0)
            {
                if (DecodePacket(true) == false)
                    break;
            }

            // If still stuck then force playback
            if (encodedBuffers.Count > 10)
            {
                // A backlog still above 10 gets one more decode with the volume check turned off.
                DecodePacket(false);
            }
        }

        protected AudioSample TakeFirstEncodedSample()
        {
            if (encodedBuffers.Count < 1)
                return null;

            AudioSample retVal = encodedBuffers[0];
            encodedBuffers.RemoveAt(0);

            return retVal;
        }


        public void TakeFirstDecodedSample(out byte[] buf)
        {
            // buf stays null when the queue is empty or another thread empties it before the
            // dequeue.
            buf = null;

            if (!decodedBuffers.IsEmpty)
                decodedBuffers.TryDequeue(out buf);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (encodedBuffers != null)
                {
                    encodedBuffers.Clear();
                    encodedBuffers = null;
                }

                if (decodedBuffers != null)
                {
                    decodedBuffers = null;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~UserAudioStream()
        {
            DisposeUtils.LogUndisposed(this);

            Dispose(false);
        }
    }
}
