using Base;

namespace Vclient
{
	/// <summary>
	/// The blob stream of the room link: blobs go out through the room client's link, and each
	/// frame put back together goes to its OnNetworkMessage.
	/// </summary>
	public class RoomStream : StreamManager
	{
		private RoomClient m_roomClient;

		public RoomStream(RoomClient aRoomClient, Base.Metrics.StreamManagerCounters aCounters)
			: base(aRoomClient, aCounters)
		{
			m_roomClient = aRoomClient;
		}

		public override void SendNetworkMessage(ObjectMsg msg)
		{
			m_roomClient.SendNetworkMessage(msg);
		}

		public override void OnNetworkMessage(ObjectMsg msg)
		{
			m_roomClient.OnNetworkMessage(msg);
		}

		public override void readyForMore(ushort aStreamId)
		{
			m_roomClient.readyForMore(aStreamId);
		}
	}

	/// <summary>
	/// The same over the peer-to-peer link.
	/// </summary>
	public class P2PStream : StreamManager
	{
		private P2P m_p2p;

		public P2PStream(P2P aP2P)
			: base(aP2P, null)
		{
			m_p2p = aP2P;
		}

		public override void SendNetworkMessage(ObjectMsg msg)
		{
			m_p2p.SendNetworkMessage(msg);
		}

		public override void OnNetworkMessage(ObjectMsg msg)
		{
			m_p2p.OnNetworkMessage(msg);
		}

		public override void readyForMore(ushort aStreamId)
		{
			m_p2p.readyForMore(aStreamId);
		}
	}

	/// <summary>
	/// Named by RoomClient's using lines; holds nothing the room client calls.
	/// </summary>
	public static class SubscriptionManager
	{
	}
}
