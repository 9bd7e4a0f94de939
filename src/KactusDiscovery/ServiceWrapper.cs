using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a channel of contract T to the service valueB on the server valueA (host:port), over
    /// net.tcp with no security. The contract requires a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }
}
