/*
 * Opens a client channel over an encrypted named pipe to the listener's address plus its "Command"
 * endpoint, and forwards command strings through it.
 */
using System.Globalization;
using System.ServiceModel;

namespace SourceTree.Remote.Test
{
	public class ClientEndpoint
	{
		private IRemoteCommand _command;

		public void Start()
		{
			EndpointAddress address = new EndpointAddress(string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "net.pipe://SourceTree/Test", "Command"));
			NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);

			_command = ChannelFactory<IRemoteCommand>.CreateChannel(binding, address);
		}

		public void SendCommand(string command)
		{
			// Does nothing until Start has created the channel.
			_command?.SendCommand(command);
		}
	}
}
