using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Media;
using Android.Widget;
using Xamarin.Forms;
using Base;
using Vclient;
using Debug = System.Diagnostics.Debug;

namespace MiroBex.Droid
{
    public class AudioSpeaker : MyThread, IDisposable
    {
        #region Public functions

        static Vclient.AudioOutputMode s_curOutput = Vclient.AudioOutputMode.AutomaticSelect;
        public AudioSpeaker() : base(null)
        {
            // A 320-byte unmanaged block, one 160-sample frame. It is freed in Clean.
            unmanagedPointer = Marshal.AllocHGlobal(320);
            MessagingCenterX.Subscribe<AudioMic, object>(this, "LoopBackAudioTest", (sender, arg) =>
            {
                ObjectMsg msg = (ObjectMsg)arg;
                LoopBackTest(msg);
            });
        }

        public void SetRoomId(ulong aRoomId)
        {
            roomId = aRoomId;
        }
        public void SetAudioProcessor(AudioProcessor aAudioProcessor)
        {
            audioProcessor = aAudioProcessor;
        }

        /// <summary>
        /// The first call starts the thread, and Init then enables playback. Later calls only post
        /// an enable message.
        /// </summary>
        public void TurnSpeakerOn()
        {
            if (isRunning())
            {
                Enable(true);
                return;
            }
            StartThread("Audio Speaker Thread");
        }

        public void TurnSpeakerOff()
        {
            if (isRunning())
            {
                Enable(false);
            }
        }

        public void SetVolume(Int32 value)
        {
            // not implemented for android....
        }

        public UInt64 GetAudioGaps()
        {
            return m_audioGaps;
        }

        public Int32 GetVolume()
        {
            return 0;
        }

        public void onAudioMsg(ObjectMsg msg)
        {
            ThreadMessage tmsg = new ThreadMessage(OpCode.ProcessAudio);
            tmsg.Append(msg);
            PostThreadMessage(tmsg);
        }

        public void DeleteUserStream(UInt64 aUserId)
        {
            ThreadMessage tmsg = new ThreadMessage(OpCode.DeleteUserStream);
            tmsg.Append(aUserId);
            PostThreadMessage(tmsg);
        }

        public void OnTalkerVolume(ulong aUserId, int aVolume)
        {
        }
        #endregion

        #region Dispose / Destructor
        public void Dispose()
        {
            Logger.DLog(" --- public Dispose Audio Speaker  -----");

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~AudioSpeaker()
        {
            DisposeUtils.LogUndisposed(this);
            Dispose(false);
        }

        /// <summary>
        /// Waits for the Play task before stopping the thread and releasing the track. If the track
        /// were freed first, a write still in progress could touch a released track.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Logger.DLog(" --- protected Dispose Audio Speaker  -----");

            mPlaying = false;
            if (disposing)
            {
                MessagingCenterX.Unsubscribe<AudioMic, object>(this, "LoopBackAudioTest");
                MessagingCenterX.verify(null, this);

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

        #region Private functions

        void Enable(Boolean aEnable)
        {
            ThreadMessage msg = new ThreadMessage(OpCode.EnableSpeaker);
            msg.Append(aEnable);
            PostThreadMessage(msg);
        }

        /// <summary>
        /// Called only after the thread and the Play task have stopped, because it disposes the
        /// streams and frees the unmanaged block without locking.
        /// </summary>
        void Clean()
        {
            foreach (DroidAudioStream stream in userStreams)
            {
                stream.Dispose();
            }
            userStreams.Clear();

            if (audioTrack != null)
            {
                audioTrack.Stop();
                audioTrack.Release();
                audioTrack = null;
            }

            if (audioProcessor != null)
            {
                audioProcessor = null;
            }

            Marshal.FreeHGlobal(unmanagedPointer);
        }

        #endregion


        #region Android specific

        public static Boolean IsHeadsetPlugged { get; set; }
        public static Boolean IsBluetoothPlugged { get; set; }

        /// <summary>
        /// A wired headset maps to Handset mode, so audio goes to the headset rather than
        /// Bluetooth. With nothing plugged in it falls back to the earpiece.
        /// </summary>
        private static void detectAutomaticAudioOutput()
        {
            if (IsHeadsetPlugged == true)
                setAudioOutputActual(Vclient.AudioOutputMode.Handset);
            else if (IsBluetoothPlugged == true)
                setAudioOutputActual(Vclient.AudioOutputMode.Bluetooth);
            else
                setAudioOutputActual(Vclient.AudioOutputMode.Handset);
        }

        private static void setAudioOutputActual(Vclient.AudioOutputMode val)
        {
            AudioManager audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Context.AudioService);
            Logger.DLog("Audio Output: {0}", val.ToString());
            switch (val)
            {
                // Communication mode with SCO and the speakerphone off routes audio to the
                // earpiece or a wired headset.
                case Vclient.AudioOutputMode.Handset:
                    audioManager.Mode = Mode.InCommunication;
                    audioManager.StopBluetoothSco();
                    audioManager.BluetoothScoOn = false;
                    audioManager.SpeakerphoneOn = false;
                    break;
                case Vclient.AudioOutputMode.SpeakerPhone:
                    // The speakerphone uses Normal mode. SCO is stopped first so Bluetooth does
                    // not keep the route.
                    audioManager.Mode = Mode.Normal;
                    audioManager.StopBluetoothSco();
                    audioManager.BluetoothScoOn = false;
                    audioManager.SpeakerphoneOn = true;
                    break;
                case Vclient.AudioOutputMode.Bluetooth:
                    audioManager.Mode = Mode.InCommunication;
                    audioManager.StartBluetoothSco();
                    audioManager.BluetoothScoOn = true;
                    audioManager.SpeakerphoneOn = false;
                    break;
            }
        }

        /// <summary>
        /// Remembers the requested mode, including automatic, so that ResumeAudioOutput can reapply
        /// it. With automatic, the connected devices are checked again each time.
        /// </summary>
        private static void setAudioOutput(Vclient.AudioOutputMode val)
        {
            s_curOutput = val;
            if (val == Vclient.AudioOutputMode.AutomaticSelect)
                detectAutomaticAudioOutput();
            else
                setAudioOutputActual(val);
        }

        public static void ResumeAudioOutput()
        {
            setAudioOutput(s_curOutput);
        }
        #endregion
        #region Private Variables
        private List<DroidAudioStream> userStreams = new List<DroidAudioStream>();



        private IntPtr unmanagedPointer;
        private AudioProcessor audioProcessor;

        private CancellationTokenSource tokenSource;
        private CancellationToken token;
        private System.Threading.Tasks.Task task;
        private UInt64 roomId;
        private UInt64 m_audioGaps;
        private Boolean mPlaying;
        byte[] silentBuffer;
        AudioTrack audioTrack;
        int mBufferSize;
        #endregion
        #region Thread Functions

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
        void Init()
        {
            try
            {
                int rate = 16000;
                // Tries 16000 Hz first and falls back to 44100 Hz when the device reports no valid
                // buffer size. If both fail, no track is created and enable requests are ignored.
                mBufferSize = AudioTrack.GetMinBufferSize(rate, Android.Media.ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
                if (mBufferSize < 1)
                {
                    rate = 44100;
                    mBufferSize = AudioTrack.GetMinBufferSize(rate, Android.Media.ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
                }
                if (mBufferSize < 1)
                {
                    Logger.DLog("Can't start speaker.  Failed to find supported config.");
                    return;
                }

                Logger.DLog("speaker out buf size {0}", mBufferSize);
                // The buffer must hold at least one 320-byte mixed frame.
                if (mBufferSize < 320) mBufferSize = 320;
                silentBuffer = new byte[640];

                setAudioOutput(VSettings.load().AudioOutputMode);
                // Phones play on the voice-call stream so routing to the earpiece works, while
                // tablets use the music stream. The hardware volume keys follow the same choice.
                Android.Media.Stream streamType = Android.Media.Stream.VoiceCall;
                if (Device.Idiom == TargetIdiom.Tablet)
                    streamType = Android.Media.Stream.Music;
                MainActivity.Instance.VolumeControlStream = streamType;
                audioTrack = new AudioTrack(streamType, rate, Android.Media.ChannelOut.Mono, Android.Media.Encoding.Pcm16bit, mBufferSize, AudioTrackMode.Stream);

                // Init runs on the speaker thread, so this only queues the enable message. The
                // track starts when that message is handled.
                Enable(true);
            }
            catch (Exception e)
            {
                Logger.DLog("{0}: {1}", e.GetType().Name, e.Message);
            }
        }

        protected override void ThreadStarted()
        {
            Logger.DLog("Audio Speaker Thread started. id {0}", Thread.CurrentThread.ManagedThreadId);
            Init();
        }

        public override void OnThreadMessage(ThreadMessage tmsg)
        {
            // Messages that arrive after the thread stops are dropped without being processed.
            if (!isRunning()) return;
            if (tmsg.m_opcode == OpCode.ProcessAudio)
            {
                ObjectMsg msg = (ObjectMsg)(tmsg.NextMessage());
                m_audioGaps += onReceiveAudio(msg);
            }
            else if (tmsg.m_opcode == OpCode.EnableSpeaker)
            {
                bool enable = (bool)(tmsg.NextMessage());
                if (audioTrack != null)
                {
                    if (enable)
                    {
                        Logger.DLog("you turned the speaker on");
                        // Guards against a second enable starting another Play task on the same
                        // track.
                        if (mPlaying == false)
                        {
                            mPlaying = true;
                            audioTrack.Play();
                            tokenSource = new CancellationTokenSource();
                            token = tokenSource.Token;
                            task = new System.Threading.Tasks.Task(() => Play(), token);
                            task.Start();
                        }
                    }
                    else
                    {
                        // turn speaker off.
                        Logger.DLog("you turned the speaker off");
                        // Clearing mPlaying before stopping lets the Play loop exit. Waiting on
                        // the task afterwards makes sure no write is still in progress once this
                        // returns.
                        mPlaying = false;
                        audioTrack.Stop();
                        if (tokenSource != null)
                        {
                            tokenSource.Cancel();   // this cancels the token.
                            tokenSource.Dispose();  // also dispose of all handler resources
                            tokenSource = null;
                        }
                        if (task != null)
                        {
                            task.Wait();
                            task = null;
                        }
                    }
                }
            }
            else if (tmsg.m_opcode == OpCode.DeleteUserStream)
            {
                UInt64 userId = (UInt64)(tmsg.NextMessage());
                DelStream(userId);
            }
        }

        /// <summary>
        /// Returns the gap count that the user's stream reports for these frames. This total is
        /// added to m_audioGaps.
        /// </summary>
        UInt64 onReceiveAudio(ObjectMsg msg)
        {
            int frames = 0;
            UInt64 audioGaps = 0;
            UInt64 userId = msg.ReadUInt64();
            Util.EncodeType encodeType = (Util.EncodeType)msg.ReadByte();
            Int16 iFlag = msg.ReadInt16();
            // The packet is a sequence of frames, each a length, a sequence number and that many
            // bytes. A length of zero or less ends the packet.
            while (iFlag > 0)
            {
                frames++;
                uint seqNum = msg.ReadUInt32();
                byte[] buffer = msg.ReadBytes(iFlag);

                // An unknown speaker gets a new stream, so the first packet from a talker creates
                // its decoder.
                DroidAudioStream stream = GetUserStream(userId);
                if (stream != null)
                {
                    audioGaps += stream.AddEncodedBuffer(roomId, seqNum, encodeType, buffer, iFlag);
                }
                iFlag = msg.ReadInt16();
            }
            return audioGaps;
        }
        /// <summary>
        /// Runs on its own task and keeps looping until the thread stops or the speaker is
        /// disabled. Any write or mix exception ends playback for this task, and mPlaying stays
        /// true.
        /// </summary>
        void Play()
        {
            while (m_running && mPlaying)
            {
                try
                {
                    bool bSilent = true;

                    byte[] buff = getMixedBuffer();

                    if (buff != null && buff.Length != 0)
                    {
                        bSilent = false;
                        audioTrack.Write(buff, 0, buff.Length);
                    }
                    if (bSilent)
                    {
                        // Writes 160 bytes (80 samples) of silence when no speaker has data, so
                        // the track keeps playing. The blocking write also paces this loop instead
                        // of letting it spin.
                        audioTrack.Write(silentBuffer, 0, 160);     // always write something...
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(e.Message);
                    break;
                }
            }
        }

        void LoopBackTest(ObjectMsg msg)
        {
            msg.ReadHeader();
            int nBytes = msg.ReadInt32();
            byte[] buffer = msg.ReadBytes(nBytes);
            // Loopback audio is fed as talker 0 and goes straight into the decoded queue, skipping
            // decoding.
            DroidAudioStream stream = GetUserStream(0);
            stream.decodedBuffers.Enqueue(buffer);
        }

        /// <summary>
        /// Searches by linear scan and creates and registers a stream when the id is missing, so it
        /// never returns null. Locks userStreams because Play reads the list from another thread.
        /// </summary>
        DroidAudioStream GetUserStream(UInt64 talkerId)
        {
            lock (userStreams)
            {
                for (int i = 0; i < userStreams.Count; i++)
                {
                    if (userStreams[i].userId == talkerId)
                    {
                        return userStreams[i];
                    }
                }
                DroidAudioStream stream = new DroidAudioStream(talkerId, this);
                userStreams.Add(stream);
                return stream;
            }
        }

        public void DelStream(UInt64 talkerId)
        {
            lock (userStreams)
            {
                for (int i = 0; i < userStreams.Count; i++)
                {
                    if (userStreams[i].userId == talkerId)
                    {
                        userStreams[i].Dispose();
                        userStreams.RemoveAt(i);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Takes at most one decoded frame from each speaker's stream and sums them. Returns null
        /// when no stream has a frame ready, and the caller then writes silence.
        /// </summary>
        byte[] getMixedBuffer()
        {
            byte[] mixBuffer = null;
            lock (userStreams)
            {
                for (int i = 0; i < userStreams.Count; i++)
                {
                    byte[] buff = null;
                    userStreams[i].TakeFirstDecodedSample(out buff);
                    if (buff != null)
                    {
                        if (mixBuffer == null)
                        {
                            // The first stream's decoded buffer becomes the mix target, so later
                            // streams are summed into that stream's own array in place.
                            mixBuffer = buff;
                        }
                        else
                        {
                            mix(ref mixBuffer, buff);
                        }
                    }
                }
            }
            return mixBuffer;
        }

        unsafe void mix(ref byte[] aOne, byte[] aTwo)
        {
            fixed (byte* a = aOne, b = aTwo)
            {
                Int32 iVal = 0;
                Int16* pOne = (Int16*)a;
                Int16* pTwo = (Int16*)b;
                // Mixes exactly 160 Int16 samples (320 bytes), one frame of 10 ms mono at 16000
                // Hz. Both buffers must hold at least 320 bytes, because the pointers are not
                // bounds-checked.
                for (int i = 0; i < 160; i++)
                {
                    // The sum is taken in Int32 so it cannot wrap, then clamped to the Int16
                    // range. For example 30000 + 10000 gives 40000, which is stored as 32767.
                    iVal = *pOne + *pTwo;
                    if (iVal > 32767) iVal = 32767;
                    if (iVal < -32768) iVal = -32768;
                    *pOne = (Int16)iVal;
                    pOne++; pTwo++;
                }
            }
        }
        #endregion

    }
}
