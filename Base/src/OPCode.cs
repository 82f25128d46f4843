namespace Base
{
	/// <summary>
	/// Names P2P uses for OpMessage codes.
	/// </summary>
	public static class OPCode
	{
		public const ushort OP_NET_BLOB = OpMessage.OP_NET_BLOB;
		public const ushort OP_NET_BLOB_ERROR = OpMessage.OP_NET_BLOB_ERROR;
		public const ushort OP_ACK_BLOB = OpMessage.OP_ACK_BLOB;
		public const ushort OP_DEL_BLOB = OpMessage.OP_DEL_BLOB;
		public const ushort OP_PING_RESP = OpMessage.OP_PING_RESPONSE;
	}
}
