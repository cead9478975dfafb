/*
 * Forwards each multi-packet body chunk to the network's multi-packet handler.
 */
namespace ETModel
{
	[MessageHandler(AppType.AllServer)]
	public class RPC_MultiPacketBodyHandler : AMHandler<RPC_MultiPacketBody>
	{
		protected override async ETTask Run(Session session, RPC_MultiPacketBody message)
		{
			// When no handler is set, the chunk is dropped without error.
			session.Network.MultiPacketHandler?.Append(session, message.Data);
			await ETTask.CompletedTask;
		}
	}
}
