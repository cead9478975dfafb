/*
 * Passes the channel from the awake call into the session's own Awake.
 */
using System.Net.Sockets;

namespace ETModel
{
    [ObjectSystem]
    public class SessionAwakeSystem: AwakeSystem<Session, AChannel>
    {
        public override void Awake(Session self, AChannel channel)
        {
            self.Awake(channel);
        }
    }
}
