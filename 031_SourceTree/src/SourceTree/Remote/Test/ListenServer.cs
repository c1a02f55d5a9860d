/*
 * Hosts a single CommandService instance on a named pipe and re-raises each command it receives as
 * this class's own event, with the service as sender. Stop does nothing before Start or after an
 * earlier Stop.
 */
using System;
using System.ServiceModel;

namespace SourceTree.Remote.Test
{
	public class ListenServer
	{
		const string _address = "net.pipe://SourceTree/Test";

		public event EventHandler<RemoteCommandEventArgs> OnCommandRecieved;

		CommandService _service;
		ServiceHost _host;

		public void Start()
		{
			_service = new CommandService();
			_service.OnCommandRecieved += _service_OnCommandRecieved;

			// Passing an instance here only works because CommandService is marked with the Single
			// instance mode.
			_host = new ServiceHost(_service, new Uri[] { new Uri(_address) });

			_host.AddServiceEndpoint(typeof(IRemoteCommand), new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport), "Command");
			_host.Open();
		}

		public void Stop()
		{
			if (_host != null &&
				_host.State != CommunicationState.Closed)
			{
				_host.Close();
				// Clearing the host makes any later Stop return early.
				_host = null;
			}
		}

		private void _service_OnCommandRecieved(object sender, RemoteCommandEventArgs e)
		{
			EventHandler<RemoteCommandEventArgs> handler = OnCommandRecieved;
			handler?.Invoke(sender, e);
		}
	}
}
