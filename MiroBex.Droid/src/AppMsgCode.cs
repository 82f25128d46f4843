using Base;

namespace MiroBex.Droid
{
	/// <summary>
	/// The codes RemoteVideoView tells frames by: the network opcodes of the two frame layouts
	/// (as VideoReceiver reads them) and the decoder thread's message (VideoDecoderMediaCodec's 21).
	/// </summary>
	public enum AppMsgCode
	{
		INDIVIDUAL_VIDEO_FRAME = OpMessage.OP_STREAM_FRAME,
		RETURN_DECODER_FRAME = OpMessage.OP_VIDEO_STREAM,
		RETURN_DECODER_FRAME_INSERT_FIX = OpMessage.OP_VIDEO,
		ANDROID_DECODER_FRAME = 21
	}

	/// <summary>
	/// AudioSpeaker's thread-message codes.
	/// </summary>
	public static class OpCode
	{
		public const int ProcessAudio = 1;
		public const int EnableSpeaker = 2;
		public const int DeleteUserStream = 3;
	}

	/// <summary>
	/// The btnNo AndroidDevice's dialogs hand to DialogButtonSelected, numbered as Base's DialogBoxBtn.
	/// </summary>
	public enum DlgButton
	{
		Btn_Close = 0,
		Btn1_Click = (int)DialogBoxBtn.CLICKED_YES,
		Btn2_Click = (int)DialogBoxBtn.CLICKED_NO
	}
}
