using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Base;
using MiroBex.Host;
using Vclient;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// Looper, Application.Current, the factories and the settings are one per process: no two test classes run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiroBex.Tests
{
	/// <summary>
	/// The Android part's jobs, run by the program as it starts on the stand-in device: the device
	/// signs in, enters its room, and Alice (a client-library user) is in the room with it.
	/// </summary>
	public class DroidTests : IClassFixture<DroidTests.Device>
	{
		public class Device : VclientTests.ServerFixture, IDisposable
		{
			public readonly HostSession app;
			public readonly VclientTests.Client alice;
			// the device's media messages Alice has used (each is sent back once at most)
			public readonly HashSet<object> used = new HashSet<object>();

			public Device()
			{
				Environment.SetEnvironmentVariable("ANDROID_DATA", Environment.GetEnvironmentVariable("MIROBEX_SETTINGS_DIR"));
				VSettings.load(false).DeviceToken = "device-token-0001";
				Android.Media.AudioRecord.Source = new Tone();
				Android.Content.PM.PackageManager.AnswerRequests = true;
				app = new HostSession();
				Until(() => Client != null && RoomState.SpeakerState == RoomState.MediaState.ON, "the device in its room");
				alice = VclientTests.Client.LogOn("alice@example.com", "alice-pass");
				alice.Events.Wait("OnRoomModelChanged");
				alice.EnterRoom(5002);
			}

			public RoomPage Page
			{
				get { return app.Run(() => ((NavigationPage)Application.Current.MainPage).CurrentPage as RoomPage); }
			}

			public RoomClient Client
			{
				get { return Page == null ? null : (RoomClient)typeof(RoomPage).GetField("roomClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Page); }
			}

			public new void Dispose()
			{
				alice.Dispose();
				app.Dispose();
				base.Dispose();
			}
		}

		/// <summary>
		/// What the microphone hears: a 440 Hz tone, 16-bit samples at 16 kHz, without end.
		/// </summary>
		public class Tone : System.IO.Stream
		{
			private long m_sample;

			public override int Read(byte[] buffer, int offset, int count)
			{
				for (int i = 0; i + 1 < count; i += 2, m_sample++)
				{
					short s = (short)(8000 * Math.Sin(m_sample * 2 * Math.PI * 440 / 16000));
					buffer[offset + i] = (byte)s;
					buffer[offset + i + 1] = (byte)(s >> 8);
				}
				return count & ~1;
			}

			public override bool CanRead => true;
			public override bool CanSeek => false;
			public override bool CanWrite => false;
			public override long Length => throw new NotSupportedException();
			public override long Position { get => m_sample * 2; set => throw new NotSupportedException(); }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();
			public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		}

		private readonly Device d;

		public DroidTests(Device device)
		{
			d = device;
		}

		private static void Until(Func<bool> done, string what)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.Now < end, "no " + what);
				Thread.Sleep(100);
			}
		}

		private void MicOn()
		{
			if (!RoomState.IsMicOn)
			{
				d.app.Tap("buttonMic");
			}
		}

		private void CameraOn()
		{
			if (!RoomState.IsCameraOn)
			{
				d.app.Tap("buttonCamera");
			}
		}

		private void Menu(string item)
		{
			d.app.Tap("buttonMore");
			d.app.Tap(item);
		}

		/// <summary>
		/// The dialog on the screen that shows the text.
		/// </summary>
		private static ScreenDialog Dialog(string text)
		{
			Until(() => Screen.Dialog?.ToString().Contains(text) == true, "dialog " + text);
			return Screen.Dialog;
		}

		/// <summary>
		/// The oldest media message of the device (of those that fit) that Alice has not used yet.
		/// </summary>
		private ObjectMsg Heard(string call, Func<ObjectMsg, bool> fits = null)
		{
			object[] args = d.alice.Room.Wait(call, a => a.Last() is ObjectMsg m && !d.used.Contains(m) && (fits == null || fits(m)));
			ObjectMsg msg = (ObjectMsg)args.Last();
			d.used.Add(msg);
			msg.Rewind();
			return msg;
		}

		// a frame message: byte version, u64 user, u16 stream, byte frame type, byte codec...
		private static bool Is(ObjectMsg frame, Util.MediaCodec codec)
		{
			frame.Rewind();
			frame.ReadBytes(12);
			bool fits = frame.ReadByte() == (byte)codec;
			frame.Rewind();
			return fits;
		}

		/// <summary>
		/// Alice sends a message of the device back to the room as hers: the same bytes with her
		/// user id in place of the device's (after `skip` leading bytes).
		/// </summary>
		private ObjectMsg AsAlice(ObjectMsg msg, int skip)
		{
			ObjectMsg echo = new ObjectMsg(msg.OpCode);
			echo.SendBytes(msg, skip);
			Assert.Equal(1004UL, msg.ReadUInt64());
			echo.SendUInt64(1001);
			echo.SendBytes(msg, msg.RemainingMessageSize);
			return echo;
		}

		[Fact]
		public void MicrophoneSamplesReachTheRoomAsOpusAudio()
		{
			MicOn();
			ObjectMsg msg = Heard("OnAudio");
			Assert.Equal(1004UL, msg.ReadUInt64());
			Assert.Equal((byte)Util.EncodeType.ET_OPUS_VBR_16, msg.ReadByte());
			Assert.True(msg.ReadInt16() > 0);
		}

		/// <summary>
		/// Alice answers with the device's own audio as hers until its speaker has played half a
		/// second of it.
		/// </summary>
		private void EchoUntilPlayed()
		{
			MicOn();
			long before = Android.Media.AudioTrack.Audible;
			DateTime end = DateTime.Now.AddSeconds(20);
			while (Android.Media.AudioTrack.Audible - before < 16000)
			{
				Assert.True(DateTime.Now < end, "no audio played");
				ObjectMsg echo = AsAlice(Heard("OnAudio"), 0);
				d.alice.loop.Run(() => d.alice.rc.SendNetworkMessage(echo));
			}
		}

		[Fact]
		public void RoomAudioIsDecodedAndPlayed()
		{
			EchoUntilPlayed();
		}

		[Fact]
		public void CameraFramesAreStreamedAsVp8()
		{
			CameraOn();
			object[] start = d.alice.Room.Wait("OnStartVideo", a => (ulong)a[1] == 1004 && (Util.StreamType)a[2] == Util.StreamType.ST_VIDEO);
			Assert.Equal(Util.MediaCodec.MC_VP8, (Util.MediaCodec)start[3]);
			ObjectMsg frame = Heard("OnVideoFrame", f => Is(f, Util.MediaCodec.MC_VP8));
			Assert.Equal(OpMessage.OP_VIDEO_STREAM, frame.OpCode);
		}

		[Fact]
		public void ARemoteVp8StreamIsDecodedIntoItsVideoView()
		{
			CameraOn();
			object[] start = d.alice.Room.Wait("OnStartVideo", a => (ulong)a[1] == 1004 && (Util.StreamType)a[2] == Util.StreamType.ST_VIDEO);
			EchoUntilDrawn(start);
		}

		/// <summary>
		/// Alice starts a stream like the device's (type, codec, size) and sends the device's frames
		/// of it back as hers until her video view on the device shows a picture.
		/// </summary>
		private void EchoUntilDrawn(object[] start)
		{
			Util.MediaCodec codec = (Util.MediaCodec)start[3];
			ushort stream = d.alice.loop.Run(() => d.alice.rc.NextStreamId());
			ObjectMsg begin = new ObjectMsg(OpMessage.OP_START_VIDEO);
			begin.SendUInt16(stream);
			begin.SendUInt64(1001);
			begin.SendByte((byte)(Util.StreamType)start[2]);
			begin.SendByte((byte)codec);
			begin.SendString("Alice Archer");
			begin.SendInt32((int)start[5]);
			begin.SendInt32((int)start[6]);
			d.alice.loop.Run(() => d.alice.rc.StreamMessage(stream, begin));
			Func<int> colours = () => d.app.Run(() =>
			{
				RemoteVideoView view = Descendants(d.Page).OfType<RemoteVideoView>().FirstOrDefault(v => v.userId == 1001 && v.streamId == stream);
				Android.Views.View shown = view == null ? null : Platform.GetRenderer(view)?.View;
				if (shown == null || shown.Width <= 0)
				{
					return 0;
				}
				Android.Graphics.Bitmap screen = Android.Graphics.Bitmap.CreateBitmap(shown.Width, shown.Height, Android.Graphics.Bitmap.Config.Argb8888);
				shown.Draw(new Android.Graphics.Canvas(screen));
				int[] pixels = new int[screen.Width * screen.Height];
				screen.GetPixels(pixels, 0, screen.Width, 0, 0, screen.Width, screen.Height);
				return pixels.Distinct().Count();
			});
			DateTime end = DateTime.Now.AddSeconds(20);
			while (colours() < 50)
			{
				Assert.True(DateTime.Now < end, "no picture in Alice's video view");
				ObjectMsg echo = AsAlice(Heard("OnVideoFrame", f => Is(f, codec)), 1);
				d.alice.loop.Run(() => d.alice.rc.StreamMessage(stream, echo));
			}
		}

		private static IEnumerable<Element> Descendants(Element e)
		{
			return new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
		}

		[Fact]
		public void TheUdpLinkCarriesEncipheredAudioBothWays()
		{
			d.app.Run(() => d.Page.SetAllowUDP(true));
			try
			{
				Until(() => d.Client.HaveUDP(), "UDP link");
				EchoUntilPlayed();
				Assert.True(d.Client.HaveUDP());
				// a link whose server name does not resolve stops and tells its owner
				BaseTests.Receiver owner = new BaseTests.Receiver();
				new UdpSocket(owner, new byte[32], 5002, 1004).Connect("no-such-host.invalid", 4444, "udp");
				Assert.Equal((int)Base.Util.MessageType.MESSAGE_TYPE_ON_UDP_SOCKET_SHUTDOWN, owner.Next().m_opcode);
			}
			finally
			{
				d.app.Run(() => d.Page.SetAllowUDP(false));
			}
		}

		[Fact]
		public void ASnapshotIsUploadedToTheRoomContent()
		{
			CameraOn();
			d.app.WaitFor("buttonSnap");
			d.app.Tap("buttonSnap");
			d.alice.Room.Wait("OnAddContentItem", a => ((Base.Content.DBItem)a[0]).name.StartsWith("Snap "));
		}

		[Fact]
		public void TheScreenIsSharedUntilStopped()
		{
			Menu(MiroBex.Resx.AppResources.Label_ShareScreen);
			Dialog("Start recording or casting");
			Assert.True(d.app.Answer("Start now"));
			object[] start = d.alice.Room.Wait("OnStartVideo", a => (Util.StreamType)a[2] == Util.StreamType.ST_SHARE);
			// the share's frames reach Alice; a share of hers, in the same form, is drawn on the device
			EchoUntilDrawn(start);
			Menu(MiroBex.Resx.AppResources.Label_StopSharingScreen);
			d.alice.Room.Wait("OnStopVideo", a => (ushort)a[0] == (ushort)start[0]);
		}

		[Fact]
		public void AScannedQrLinkIsOpened()
		{
			Menu(MiroBex.Resx.AppResources.Label_ScanQrCode);
			Dialog("Scan a code");
			Assert.True(d.app.Answer("https://www.example.com/manual"));
			Assert.Contains(MiroBex.Resx.AppResources.Label_OpenLink, Dialog("https://www.example.com/manual").Buttons);
			Assert.True(d.app.Answer(MiroBex.Resx.AppResources.Label_OpenLink));
		}

		[Fact]
		public void AnAttachedUsbCameraIsConnectedOnceAllowed()
		{
			Android.Hardware.Usb.UsbDevice camera = new Android.Hardware.Usb.UsbDevice("/dev/bus/usb/001/002", "UVC Camera");
			Com.Brisaren.Usb.USBMonitor.Attach(camera);
			Dialog("UVC Camera");
			Assert.True(d.app.Answer("OK"));
			Until(() => App.m_isUSBCameraAttached, "USB camera connected");
			Assert.Same(camera, d.app.Activity.m_UsbControlBlock.Device);
			Com.Brisaren.Usb.USBMonitor.Detach(camera);
			Until(() => !App.m_isUSBCameraAttached, "USB camera gone");
		}

		[Fact]
		public async Task APermissionIsAskedAndTheAnswerKept()
		{
			ISystemPermissions permissions = DependencyService.Get<ISystemPermissions>();
			Android.Content.PM.PackageManager.AnswerRequests = null;
			Android.Content.PM.PackageManager.Granted.Remove(Android.Manifest.Permission.Camera);
			try
			{
				Task<bool> asked = d.app.Run(() => permissions.CheckAndRequestCameraPermission());
				Dialog("CAMERA");
				Assert.True(d.app.Answer("Deny"));
				Assert.False(await asked);
				asked = d.app.Run(() => permissions.CheckAndRequestCameraPermission());
				Dialog("CAMERA");
				Assert.True(d.app.Answer("Allow"));
				Assert.True(await asked);
				Assert.True(permissions.HasCameraPermission());
			}
			finally
			{
				Android.Content.PM.PackageManager.Granted.Add(Android.Manifest.Permission.Camera);
				Android.Content.PM.PackageManager.AnswerRequests = true;
			}
		}
	}
}
