using Base;
using static Base.Util;

namespace MiroBex.Integration
{
	/// <summary>
	/// The names the Camera2 encoder uses for the room's video opcodes (OpMessage numbers). A
	/// frame is read the same way under either frame code; its first byte says if faces follow.
	/// </summary>
	public static class Param
	{
		public enum App : ushort
		{
			OP_START_VIDEO = OpMessage.OP_START_VIDEO,
			OP_STOP_VIDEO = OpMessage.OP_STOP_VIDEO,
			OP_FRAME = OpMessage.OP_VIDEO_STREAM,
			OP_FRAME_WITH_FACE = OpMessage.OP_VIDEO
		}
	}

	/// <summary>
	/// What a video start names in its stream-type byte: a member's camera.
	/// </summary>
	public static class Type
	{
		public enum user : byte
		{
			user_member = (byte)StreamType.ST_VIDEO
		}
	}
}
