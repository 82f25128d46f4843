using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Media;
using System.Threading;
using Android.Util;
using Android.Media.Audiofx;
using System.Runtime.InteropServices;

using Base;

using Vclient;

[assembly: Xamarin.Forms.Dependency(typeof(MiroBex.Droid.Audio))]
namespace MiroBex.Droid
{
	/// <summary>
	/// This class turns the device's Microphone ON/OFF
	/// by starting or stopping a Microphone Thread
	/// </summary>
	public class Audio : IAudio, IDisposable
	{
		private AudioMic               audioMic;
		private AudioSpeaker        audioSpeaker;

		private AudioProcessor audioProcessor;

		private RoomClient    mRoomClient;

		public static Audio s_theAudio = null;

		/* for AudioMic packet ID */
		private uint m_currentAudioPacketId;


		public Audio ()
		{
			// Runs when AudioMic posts "Need_AEC". The processor is built on the main thread and
			// handed to whichever of mic and speaker already exists. One made later gets it in
			// TurnMicOnActual or TurnSpeakerOn, so both always share the same instance.
			MessagingCenterX.Subscribe<AudioMic, bool> (this, "Need_AEC", (sender, arg) => {
				Xamarin.Forms.Device.BeginInvokeOnMainThread (() => {
					audioProcessor = new AudioProcessor ();
					// Arguments are fs, stream delay in msec and samples per frame; at 16000
					// samples per second, 160 samples span 10 ms.
					audioProcessor.Open (16000, 20, 160);
					if (audioMic != null)
						audioMic.SetAudioProcessor (audioProcessor);
					if (audioSpeaker != null)
						audioSpeaker.SetAudioProcessor (audioProcessor);
				});
			}, null);
			s_theAudio = this;
		}


		protected virtual void Dispose(bool disposing)
		{

			if (disposing) {
				MessagingCenterX.Unsubscribe<AudioMic, bool> (this, "Need_AEC");
				MessagingCenterX.verify (null, this);

				if (audioMic != null) {
					audioMic.Dispose ();
					audioMic = null;
				}

				if (audioSpeaker != null) {
					audioSpeaker.Dispose ();
					audioSpeaker = null;
				}

				if (audioProcessor != null) {
					audioProcessor.Dispose ();
					audioProcessor = null;
				}
			}

			// Also reached from the finalizer, where the mic, speaker and processor are left alone
			// and only these references are cleared; the static one only while it is still this
			// instance, not a newer one.
			mRoomClient = null;
			if (s_theAudio == this)
				s_theAudio = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~Audio() {
			DisposeUtils.LogUndisposed(this);
			Dispose(false);
		}


		#region methods defined in IAudio.cs

		// this must be called right after allocating a new Audio
		public void SetRoomClient (RoomClient aRoomClient)
		{
			mRoomClient = aRoomClient;
		}


		public uint GetCurrentPacketId ()
		{
			// While a mic exists, its counter is the live value; otherwise the id saved at the
			// last TurnMicOff or SetCurrentPacketId is returned.
			if (audioMic != null)
				m_currentAudioPacketId = audioMic.nextPacketId;
			return m_currentAudioPacketId;
		}


		/// <summary>
		/// this method must be called after allocating a new Audio
		/// </summary>
		/// <param name="pktid">New audio packet identifier.</param>
		public void SetCurrentPacketId (uint pktid)
		{
			m_currentAudioPacketId = pktid;
			if (audioMic != null)
				audioMic.nextPacketId = pktid;
		}


		public int GetMicVolume () {

			int ret = -1;

			try {
                ret = ScaleAudio.SCALE;

				Logger.DLog("  ---  micVolume = {0}", ret);

				return ret;
			}
			catch (Exception e) {
				Logger.DLog(e.ToString());
				return 0;
			}
		}


		// This routine returns a value between 0 to 255 inclusive.
		// Technically, we can increase the volume past 255, so this routine could return higher values.
		public int GetSpeakerVolume () {

			try {
				AudioManager audioManager = (AudioManager)Android.App.Application.Context.GetSystemService (Android.Content.Context.AudioService);
				int curVolume = audioManager.GetStreamVolume (global::Android.Media.Stream.Music);
				int maxVolume = audioManager.GetStreamMaxVolume (global::Android.Media.Stream.Music);
				// we want it to return a value between 0 and 255
				// the raw value is between 0 to maxVol
				double volume = (((double)curVolume)/((double)maxVolume))*((double)255);

				Logger.DLog("  ---  speakerVolume = {0}", volume);

				// Truncated toward zero: 5 of 13 gives 98.07, returned as 98.
				return (int)volume;
			}
			catch (Exception e) {
				Logger.DLog(e.ToString());
				return 0;
			}
		}


		// Technically, we should not need this because ScaleAudio class can amplify the audio.
		public void SetMicVolume (int value) {

			try {
                ScaleAudio.SCALE = value;
			}
			catch (Exception e) {
				Logger.DLog(e.ToString());
			}
		}


		// This routine can technically change the volume value past 255.
		public void SetSpeakerVolume (int value) {

			try {
				AudioManager audioManager = (AudioManager)Android.App.Application.Context.GetSystemService (Android.Content.Context.AudioService);
				var mStream = App.IsRunningOnHMT (App.s_userRecord) ? global::Android.Media.Stream.VoiceCall : global::Android.Media.Stream.Music;
				int maxVolume = audioManager.GetStreamMaxVolume (mStream);
				// Scales 0..255 onto 0..maxVolume, truncated: 128 with a maximum of 15 gives 7.53,
				// set as 7.
				double relVolume = ((double)value/(double)255)*((double)maxVolume);
				// in case value is >255, relVolume will be higher than maxVol.
				audioManager.SetStreamVolume (mStream, (int)relVolume, VolumeNotificationFlags.ShowUi);
			}
			catch (Exception e) {
				Logger.DLog(e.ToString());
			}
		}


		public void TurnMicOn ()
		{
			TurnMicOnActual ();
		}


		public void TurnMicOnActual ()
		{
			if (audioMic == null) {
				audioMic = new AudioMic ();
				audioMic.SetRoomClient (mRoomClient);
			}

			// Resume numbering from the stored id so packet ids continue across mic off/on cycles.
			audioMic.nextPacketId = m_currentAudioPacketId;

			/* AEC */
			audioMic.SetAudioProcessor (audioProcessor);

			audioMic.TurnMicOn ();
		}


		public void TurnMicOff ()
		{
			if (audioMic != null) {
				// Save the counter before stopping, so the next TurnMicOnActual continues the
				// sequence.
				m_currentAudioPacketId = audioMic.nextPacketId;
				audioMic.TurnMicOff ();
			}
		}


		public void TurnSpeakerOn ()
		{
			if (audioSpeaker == null) {
				audioSpeaker = new AudioSpeaker ();
				// SetRoomClient must have been called first, since the room id is read here.
				audioSpeaker.SetRoomId (mRoomClient.roomId);
			}

			/* AEC */
			audioSpeaker.SetAudioProcessor (audioProcessor);

			audioSpeaker.TurnSpeakerOn ();
		}


		public void TurnSpeakerOff ()
		{
			if (audioSpeaker != null) {
				audioSpeaker.TurnSpeakerOff ();
			}
		}


		public bool IsAudioOutputOn ()
		{
			if (audioSpeaker == null)
				return false;
			return audioSpeaker.isRunning ();
		}


		public void PlayAudioMsg (Base.ObjectMsg msg) {
			if (audioSpeaker != null)
				audioSpeaker.onAudioMsg (msg);
		}


		public void DeleteUserAudioStream (ulong aUserId) {
			if (audioSpeaker != null)
				audioSpeaker.DeleteUserStream (aUserId);
		}

		#endregion


		internal void SetNoiseCaptureActive (bool isActive)
		{
			if (audioMic != null) {
				audioMic.SetNoiseCaptureActive (isActive);
			}
		}


		public ulong GetAudioGaps ()
		{
			if (audioSpeaker != null)
				return audioSpeaker.GetAudioGaps ();
			else
				return 0;
		}
	}


	/// <summary>
	/// Owns one native processor handle; IntPtr.Zero means not opened or already closed.
	/// </summary>
	public class AudioProcessor : IDisposable
	{
		[DllImport("MyRoomNativeAndroid", EntryPoint = "audioProcessorCreate")]
		private static extern System.IntPtr audioProcessorCreate(int fs, int streamDelayInMsec, int numSamplesPerFrame);

		[DllImport("MyRoomNativeAndroid", EntryPoint = "audioProcessorDestroy")]
		private static extern void audioProcessorDestroy(System.IntPtr handle);

		[DllImport("MyRoomNativeAndroid", EntryPoint = "audioProcessorAddFarEnd")]
		private static extern void audioProcessorAddFarEnd(System.IntPtr handle, System.IntPtr farend);

		[DllImport("MyRoomNativeAndroid", EntryPoint = "audioProcessorAddNearEnd")]
		private static extern bool audioProcessorAddNearEnd(System.IntPtr handle, System.IntPtr nearend, System.IntPtr outbuf);

		private IntPtr _handle = IntPtr.Zero;

		public AudioProcessor()
		{
		}

		public void Open(int fs, int streamDelayInMsec, int numSamplesPerFrame) {
			_handle = audioProcessorCreate (fs, streamDelayInMsec, numSamplesPerFrame);
		}

		private void close() {
			// Guarded so repeated Dispose calls and the finalizer destroy the handle at most once.
			if (_handle != IntPtr.Zero) {
				audioProcessorDestroy (_handle);
				_handle = IntPtr.Zero;
			}
		}

		public void addFarEnd(IntPtr inFrame) {
			audioProcessorAddFarEnd (_handle, inFrame);
		}

		public void addFarEnd(Java.Nio.ByteBuffer farend) {
			// Only a direct ByteBuffer has an address to pass to native code.
			var farendPtr = farend.GetDirectBufferAddress ();
			audioProcessorAddFarEnd (_handle, farendPtr);
		}

		/// <summary>
		/// Both buffers must be direct; the processed near-end frame is written into output.
		/// </summary>
		public bool addNearEnd(Java.Nio.ByteBuffer nearend, Java.Nio.ByteBuffer output) {
			var nearendPtr = nearend.GetDirectBufferAddress ();
			var outputPtr = output.GetDirectBufferAddress ();
			return audioProcessorAddNearEnd (_handle, nearendPtr, outputPtr);
		}

		protected virtual void Dispose(bool disposing) {
			close ();
		}

		~AudioProcessor() {
			DisposeUtils.LogUndisposed(this);
			Dispose (false);
		}

		public void Dispose() {
			Dispose (true);
			GC.SuppressFinalize(this);
		}
	}

}
