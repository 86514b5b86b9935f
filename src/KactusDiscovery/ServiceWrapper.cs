using System.ServiceModel;

namespace KactusDiscovery
{
	/// <summary>
	/// Builds the WCF client channel to the application server at net.tcp://{servidor}:{puerto}/,
	/// over a NetTcpBinding without security, which carries the session the contract requires.
	/// </summary>
	public class ServiceWrapper<T>
	{
		private readonly T channel;

		public ServiceWrapper(string servidor, string puerto)
		{
			NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
			EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/");
			this.channel = new ChannelFactory<T>(binding, address).CreateChannel();
		}

		public T Channel
		{
			get
			{
				return this.channel;
			}
		}
	}
}
