// Stand-in for UnityEngine.Ping: an ICMP echo run in the background.
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool done;
        volatile int ms = -1;

        public bool isDone { get { return done; } }
        public int time { get { return ms; } }

        public Ping(string address)
        {
            Task.Run(async () =>
            {
                try
                {
                    using var p = new System.Net.NetworkInformation.Ping();
                    // This call also resolves host names, where Unity's Ping takes only an IP
                    // address.
                    var reply = await p.SendPingAsync(address, 2000);
                    if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        ms = (int)reply.RoundtripTime;
                }
                catch (System.Exception)
                {
                }
                done = true;
            });
        }
    }
}
