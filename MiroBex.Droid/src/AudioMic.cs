/*
 * Captures 16-bit mono microphone audio on a dedicated message thread, runs it through optional
 * echo cancellation, silence gating and gain boosting, encodes it with Opus and sends it to the
 * room server in batches. TurnMicOn starts the thread; ThreadStarted then calls Init, which builds
 * the AudioRecord, effects, encoder and silence detector and posts an enable message to itself.
 * Opcode 13 messages start or stop an async read loop whose task is kept in task, and the loop
 * feeds offerEncoder and then SendAudio. mRecording and m_running are the flags that end the loop,
 * and Dispose clears mRecording before waiting on task.
 */
using Android.Content;
using Android.Media;
using Android.Media.Audiofx;
using Java.Nio;
using System;
using System.Collections.Generic;
using System.IO;
using Thread = Base.MyThread;
using System.Threading.Tasks;
using Xamarin.Forms;
using Base;
using Vclient;
using System.Runtime.InteropServices;

namespace MiroBex.Droid
{
    public class AudioMic : Thread, IDisposable
    {
        /// <summary>
        /// Receives one raw read per loop pass; it is 320 bytes, which is 160 samples or 10 ms at
        /// 16 kHz.
        /// </summary>
        ByteBuffer captureBuffer;
        /// <summary>
        /// Receives software echo-processed output for one 320-byte read when addNearEnd succeeds.
        /// </summary>
        ByteBuffer processedOutput = ByteBuffer.AllocateDirect(320);
        private AudioRecord audioRecord;
        private int sampleRateInHz = 16000;
        bool mRecording = false;
        Task task = null;
        /// <summary>
        /// Gathers two 320-byte reads into one 640-byte frame, which is 320 samples or 20 ms at 16
        /// kHz. After the frame is full, the encoder also writes its Opus output back into this
        /// buffer.
        /// </summary>
        ByteBuffer mOutputBuffer = ByteBuffer.AllocateDirect(640);

        private MediaCodec mediaCodec;
        public uint nextPacketId = 0;
        AcousticEchoCanceler aec;
        NoiseSuppressor ns;
        AutomaticGainControl agc;

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);

        private OpusCodec.Encoder encoder;
        List<AudioSample> samples = new List<AudioSample>();
        RoomClient mRoomClient;
        SilenceDetector silenceDetector;
        /// <summary>
        /// Counts consecutive silent frames so that sending goes on for a while after speech stops.
        /// </summary>
        uint silentCnt = 0;
        AudioProcessor audioProcessor;

        /// <summary>
        /// Stays true unless the platform reports an acoustic echo canceler in Init. While true,
        /// offerEncoder routes input through audioProcessor.
        /// </summary>
        bool AEC_Needed = true;

        bool isNoiseCaptureActive = false;

        /// <summary>
        /// Static gain factor for quiet frames, shared by every instance; TurnMicOn and
        /// SetNoiseCaptureActive set it.
        /// </summary>
        public static short AUDIO_BOOST = 0;
        /// <summary>
        /// boostAudio compares the sum of absolute sample values over one 320-sample frame against
        /// this threshold.
        /// </summary>
        public static int AUDIO_MINLEVEL = 10000;

        public AudioMic() : base((ILogger)null)
        {

        }
        public void SetRoomClient(RoomClient aRoomClient)
        {
            mRoomClient = aRoomClient;
        }

        public void SetAudioProcessor(AudioProcessor aAudioProcessor)
        {
            audioProcessor = aAudioProcessor;
        }

        //-------------------
        public void TurnMicOn()
        {
            if (isRunning())
            {
                Console.WriteLine("Thread already running");
                Enable(true);
                return;
            }
            if (App.IsRunningOnEpsonBT200(App.s_userRecord) == true )
            {
                AUDIO_BOOST = 4;
            }
            Console.WriteLine("Starting thread");
            StartThread("Audio Mic Thread");
        }
        /// <summary>
        /// Posts a disable message, which makes the read loop exit after its current read; the
        /// recorder stays allocated.
        /// </summary>
        public void TurnMicOff()
        {
            if (isRunning())
                Enable(false);
        }

        /// <summary>
        /// Does nothing; GetVolume always returns 0.
        /// </summary>
        public void SetVolume(int value)
        {

        }

        public int GetVolume()
        {
            return 0;
        }

        #region IDisposable Support

        public void Dispose()
        {
            Base.Logger.DLog(" --- public Dispose Audio Mic  -----");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AudioMic()
        {
            DisposeUtils.LogUndisposed(this);
            Dispose(false);
        }

        /// <summary>
        /// Clearing mRecording first lets a running read loop stop, so task.Wait can return. Only
        /// the disposing path waits for it, stops the thread with a 5000 ms limit and releases the
        /// native objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Base.Logger.DLog(" --- protected Dispose Audio Mic  -----");
            mRecording = false;
            if (disposing)
            {
                // Managed Resources
                if (task != null)
                {
                    task.Wait();
                    task = null;
                }
                StopThread(5000);
                Clean();
            }
        }
        #endregion

        /// <summary>
        /// Opcode 13 carries one bool, and OnThreadMessage handles it on the mic thread, so
        /// recording state changes only there.
        /// </summary>
        private void Enable(bool aEnable)
        {
            ThreadMessage tmsg = new ThreadMessage(13);
            tmsg.Append(aEnable);
            PostThreadMessage(tmsg);
        }
        /// <summary>
        /// Stops and releases the recorder and codec, disposes the encoder and silence detector,
        /// and drops the audioProcessor reference without disposing it.
        /// </summary>
        void Clean()
        {
            if (audioRecord != null)
            {
                audioRecord.Stop();
                audioRecord.Release();
                audioRecord = null;
            }
            if (mediaCodec != null)
            {
                mediaCodec.Stop();
                mediaCodec.Release();
                mediaCodec = null;
            }

            if (encoder != null)
            {
                encoder.Dispose();
                encoder = null;
            }

            if (silenceDetector != null)
            {
                silenceDetector.Dispose();
                silenceDetector = null;
            }

            if (audioProcessor != null)
            {
                audioProcessor = null;
            }
        }
        /// <summary>
        /// GetMinBufferSize returns a value below 1 for an unsupported configuration. For that
        /// reason 16 kHz is tried first, then 44100 Hz, and Init gives up if both fail. The buffer
        /// is raised to at least 320 bytes so that one read always fits.
        /// </summary>
        void Init()
        {
            try
            {
                sampleRateInHz = 16000; 

                int minBufferSize = AudioRecord.GetMinBufferSize(sampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit);
                if (minBufferSize < 1)
                {
                    sampleRateInHz = 44100;
                    minBufferSize = AudioRecord.GetMinBufferSize(sampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit);
                }
                if (minBufferSize < 1 )
                {
                    Logger.DLog("Can't start mic recording.  Failed to find supported config.");
                    return;
                }

                Logger.DLog("mic out buf size {0}", minBufferSize);

                if (320 > minBufferSize)
                {
                    minBufferSize = 320;
                }

                captureBuffer = ByteBuffer.AllocateDirect(320);

                AudioSource audioSource ;
                // Tablets record from the plain microphone, while other devices use the
                // voice-communication source.
                if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
                { 
                    audioSource = AudioSource.Mic; 
                }
                else
                {
                    audioSource = AudioSource.VoiceCommunication; // NoiseSuppresor, AcousticEchoCanceller, AGC
                }

               
                audioRecord = new AudioRecord(audioSource, sampleRateInHz, ChannelIn.Mono, Encoding.Pcm16bit, minBufferSize);
                
                try
                {
                    // If the platform has an echo canceler, software AEC is turned off and the
                    // three effects are attached to the recorder's session. Any effect whose
                    // Create returns null is skipped.
                    if (AcousticEchoCanceler.IsAvailable == true)
                    {
                        AEC_Needed = false;
                        aec = AcousticEchoCanceler.Create(audioRecord.AudioSessionId);
                        ns = NoiseSuppressor.Create(audioRecord.AudioSessionId);
                        agc = AutomaticGainControl.Create(audioRecord.AudioSessionId);

                        if ( aec != null)
                        {
                            aec.SetEnabled(true);
                        }
                        if (ns != null)
                        {
                            ns.SetEnabled(true);
                        }
                        if ( agc != null )
                        {
                            agc.SetEnabled(true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
                }

                // Tells other subscribers through MessagingCenter that this device has no platform
                // echo canceler.
                if ( AEC_Needed == true )
                {
                    Xamarin.Forms.MessagingCenter.Send<AudioMic, bool>(this, "Need_AEC", true);
                }

                encoder = new OpusCodec.Encoder();
                // The frame size of 320 matches the 320 samples (640 bytes) that offerEncoder
                // passes to encode and isSilent.
                encoder.open(sampleRateInHz, 1, 320);
                silenceDetector = new SilenceDetector();
                silenceDetector.open(sampleRateInHz, 320);
 
                // Recording starts through the same message path that TurnMicOn uses.
                Enable(true);

            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);

            }
        }

        /// <summary>
        /// Goes through the platform codec list and returns the first encoder whose supported types
        /// match mimeType, ignoring case; it returns null if none matches. Logging is skipped when
        /// App.isAndroid40x is set.
        /// </summary>
        static MediaCodecInfo selectCodec(string mimeType)
        {
            int numCodecs = MediaCodecList.CodecCount;
            for (int i = 0; i < numCodecs; i++)
            {
                MediaCodecInfo codecInfo = MediaCodecList.GetCodecInfoAt(i);

                if (!codecInfo.IsEncoder)
                {
                    continue;
                }

                string[] types = codecInfo.GetSupportedTypes();
                for (int j = 0; j < types.Length; j++)
                {
                    if (!App.isAndroid40x)
                        Logger.DLog("name {0}   type {1}", codecInfo.Name, types[j]);
                    if (types[j].Equals(mimeType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!App.isAndroid40x)
                        Logger.DLog("found -- name {0}", codecInfo.Name);
                        return codecInfo;
                    }
                }
            }
            return null;
        }

        protected override void ThreadStarted()
        {

            Logger.DLog("Audio Mic Thread started. id {0}", System.Threading.Thread.CurrentThread.ManagedThreadId);
            Init();
        }

        /// <summary>
        /// Messages that arrive after the thread has stopped are dropped.
        /// </summary>
        public override void OnThreadMessage(ThreadMessage tmsg)
        {
            if (isRunning() == false)
                return;
            switch (tmsg.m_opcode)
            {
                case 13: 
                    bool enabled = (bool)tmsg.NextMessage();
                    if (audioRecord != null)
                    {
                        if (enabled)
                        {
                            Logger.DLog("you turned the mic on");

                            // A second enable while recording changes nothing. If an earlier read
                            // task has not finished, the new StartAsync is chained after it, so
                            // two read loops never start side by side.
                            if ( !mRecording )
                            {
                                mRecording = true;
                                // http://stackoverflow.com/questions/16425295/example-of-audiorecord-class-in-android/16426515#16426515
                                task = (task == null || task.IsCompleted) ? StartAsync() : task.ContinueWith(t => StartAsync()).Unwrap();
                            }
                        }
                        else
                        {
                            Logger.DLog("you turned the mic off");
                            mRecording = false;
                        }
                    }
                    break;
            }
        }

       private async Task StartAsync()
        {
            await StartRecorderAsync();
        }

        protected async Task StartRecorderAsync()
        {
            if (audioRecord != null)
            {
                audioRecord.StartRecording();
            }
            await ReadAudioAsync();
        }

        /// <summary>
        /// Sums the absolute values of the 320 samples in the 640-byte frame. Only when that sum is
        /// below AUDIO_MINLEVEL are all samples multiplied by AUDIO_BOOST. For example, a sum of
        /// 9000 averages about 28 per sample, and with a boost of 10 that becomes about 280. A sum
        /// of 10000 or more leaves the frame unchanged.
        /// </summary>
        static unsafe void boostAudio(ByteBuffer outputBuffer)
        {

            System.IntPtr ptr = outputBuffer.GetDirectBufferAddress();
            short* cp = (short*)ptr.ToPointer();
            short* end = cp + 320;

            Int64 level = 0;
            while (cp != end)
            {
                short v = *cp;
                if (v >= 0)
                {
                    level += v;
                }
                else
                {
                    level -= v;
                }
                cp++;
            }

            if (level < AUDIO_MINLEVEL)
            { 
                cp = (short*)ptr.ToPointer();
                while (cp != end)
                {
                    *cp = (short)(*cp * AUDIO_BOOST);
                    cp++;
                }
            }

        }
        /// <summary>
        /// Position and limit are reset before each read so that the whole 320-byte buffer can be
        /// filled again. A read that fails throws, and that ends the loop, which completes the
        /// task.
        /// </summary>
        private async Task ReadAudioAsync()
        {
            while (m_running && mRecording)
            {
                try
                {
                    captureBuffer.Position(0);
                    captureBuffer.Limit(captureBuffer.Capacity());
                    int result = await audioRecord.ReadAsync(captureBuffer, 320);
                   
                    // Both flags are checked again after the await, so data that arrives after a
                    // stop or dispose is dropped.
                    if ( m_running && mRecording && result > 0)
                    {
                        offerEncoder(captureBuffer, result);
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds 640-byte frames the same way offerEncoder does. It then sends each non-silent
        /// frame as raw PCM inside an ObjectMsg through MessagingCenter, with no encoding.
        /// </summary>
        void LoopBackTest(ByteBuffer input, int inputLength)
        {
            input.Position(0);
            input.Limit(inputLength);
            mOutputBuffer.Put(input);
            if (mOutputBuffer.Position() >= 640)
            {
                mOutputBuffer.Position(0);
                if (silenceDetector.isSilent(mOutputBuffer) == false)
                {
                    // Send to server for loopback test
                    uint msgId = 704u;

                    ObjectMsg msg = new ObjectMsg(42555,msgId);
                    msg.SendInt32(640);

                    System.IntPtr data = mOutputBuffer.GetDirectBufferAddress();
                    msg.SendBytes(data, 640);

                    msg.FinishSend();
                    Xamarin.Forms.MessagingCenter.Send<AudioMic, object>(this, "LoopBackAudioTest", msg);

                    mOutputBuffer.Position(0);
                }
                else
                {
                    Logger.DLog("--- silent ---");
                }
            }
        }


        /// <summary>
        /// Each call appends one read to mOutputBuffer, and a frame is processed once 640 bytes
        /// have gathered.
        /// </summary>
        public void offerEncoder(ByteBuffer input, int inputLength)
        {
            if (encoder != null)
            {
                input.Position(0);
                input.Limit(inputLength);

                // Software echo processing runs only when the platform canceler is missing, a
                // processor has been set and the read is a full 320 bytes. The lock keeps other
                // users of the same processor from running at the same time. If addNearEnd returns
                // false, the raw input is used instead.
                if (AEC_Needed == true && audioProcessor != null && inputLength == 320)
                {
                    lock (audioProcessor)
                    {
                        if (audioProcessor.addNearEnd(input, processedOutput))
                        {
                            processedOutput.Position(0);
                            mOutputBuffer.Put(processedOutput);
                        }
                        else
                        {
                            mOutputBuffer.Put(input);
                        }
                    }
                }
                else
                {
                    mOutputBuffer.Put(input);
                }
            
                if (mOutputBuffer.Position() >= 640)
                {

                    mOutputBuffer.Position(0);
                    bool sil = silenceDetector.isSilent(mOutputBuffer);
                    // While noise capture is active, every frame counts as non-silent and is
                    // gain-boosted.
                    if (isNoiseCaptureActive == true)
                    {
                        sil = false;
                        boostAudio(mOutputBuffer);
                    }

                    // Silent frames are still sent until 50 have come in a row, which is about one
                    // second at 20 ms per frame. After that they are dropped until a non-silent
                    // frame resets the count.
                    if (sil == true)
                    {
                        silentCnt++;
                        if (silentCnt < 50)
                        {
                            sil = false;
                        }
                    }
                    else
                    {
                        silentCnt = 0;
                    }

                    if (sil == false)
                    {
                        if (ScaleAudio.IsScalingNeeded)
                        {
                            ScaleAudio.adjustAudioScale(mOutputBuffer);
                        }
                        // Encodes the 640-byte PCM frame into the same buffer; the returned byte
                        // count is the size of the Opus packet.
                        int audioOut = encoder.encode(mOutputBuffer, 640, mOutputBuffer, 640);
                        mOutputBuffer.Position(0);
                        SendAudio(mOutputBuffer, audioOut);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Packet ids go up only when a room client is set, and the first id sent is 1.
        /// </summary>
        void SendAudio(ByteBuffer buffer, int len)
        {
            if (mRoomClient == null)
            {
                return;
            }
            nextPacketId++;
            AudioSample sample = new AudioSample(nextPacketId, len, Base.Util.EncodeType.ENCODE_OPUS);
            if (len > 0)
            {
                System.IntPtr data = buffer.GetDirectBufferAddress();
                Marshal.Copy(data, sample.data, 0, len);
            }
            samples.Add(sample);
            // Samples are sent in batches of three. A zero-length sample sends the batch at once.
            // The message holds the user id, the encode type, and then a size, id and payload for
            // each sample. An Int16 of 0 ends the sample list, and the room id comes after it.
            if (len == 0 || samples.Count >= 3)
            {
                // Send
                ObjectMsg msg = new ObjectMsg((UInt16)Base.ApiCalls.SEND_AUDIO);
                msg.SendUInt64(App.s_userRecord.userId);
                msg.SendByte((byte)Util.EncodeType.ENCODE_OPUS);
                for (int i = 0; i < samples.Count; i++)
                {
                    AudioSample sp = samples[i];
                    msg.SendInt16((Int16)sp.encodedSize);
                    msg.SendUInt32(sp.packetid);
                    if (sp.encodedSize > 0)
                    {
                        msg.SendBytes(sp.data, sp.encodedSize);
                    }
                }
                samples.Clear();
                msg.SendInt16(0); // Indication no more samples

                msg.SendUInt64(mRoomClient.roomId);
                mRoomClient.SendNetworkMessage(msg);
            }

        }

        /// <summary>
        /// It is important to not allow original captured Volume to the speakers because of multiuser feedback and audio quality
        /// </summary>
        /// <param name="isActive"></param>
        internal void SetNoiseCaptureActive(bool isActive)
        {
            Logger.DLog("Droid - AudioMic - SetNoiseCaptureActive: isActive? {0} ", isActive);
            // Turning noise capture on sets the boost to 10 and switches off the echo canceler and
            // noise suppressor; automatic gain control is left as it is. Turning it off sets the
            // boost to 0 and switches both back on. Calls that do not change the state are
            // ignored.
            if ( isNoiseCaptureActive != isActive )
            {
                isNoiseCaptureActive = isActive;
                AUDIO_BOOST = (short)(isActive == true ? 10 : 0);

                Logger.DLog("Droid - AudioMic - SetNoiseCaptureActive: AUDIO_BOOST = {0} ", AUDIO_BOOST);

                if (aec != null)
                {
                    aec.SetEnabled(!isActive);
                }
                if (ns != null)
                {
                    ns.SetEnabled(!isActive);
                }
            }
        }
    }
}
