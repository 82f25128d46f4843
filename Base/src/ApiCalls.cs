namespace Base
{
	/// <summary>
	/// Names the Android audio sender uses for OpMessage codes.
	/// </summary>
	public static class ApiCalls
	{
		public const ushort SEND_AUDIO = OpMessage.OP_AUDIO;
	}
}
