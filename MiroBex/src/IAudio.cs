using System;
using Vclient;

namespace MiroBex
{
	/// <summary>
	/// The room's microphone and speaker; the platform registers its implementation with DependencyService.
	/// </summary>
	public interface IAudio : IDisposable
	{
		void SetRoomClient(RoomClient aRoomClient);
		uint GetCurrentPacketId();
		void SetCurrentPacketId(uint pktid);
		int GetMicVolume();
		int GetSpeakerVolume();
		void SetMicVolume(int value);
		void SetSpeakerVolume(int value);
		void TurnMicOn();
		void TurnMicOff();
		void TurnSpeakerOn();
		void TurnSpeakerOff();
		void PlayAudioMsg(Base.ObjectMsg msg);
		void DeleteUserAudioStream(ulong aUserId);
	}

	public interface IAgora : IDisposable
	{
		void init(RoomClient aRoomClient);
	}
}
