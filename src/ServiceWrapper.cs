namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Opens the WCF channel to the remote service at net.tcp://{servidor}:{puerto}/KAcPrpicWCF.
    /// KAcPrpic keeps the two values and builds a new wrapper when it reconnects.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/KAcPrpicWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
