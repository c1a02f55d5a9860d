using System;
using System.ServiceModel;

namespace SourceTree.Remote.Test
{
	/// <summary>
	/// Single mode lets ListenServer pass one existing instance to ServiceHost, so its event
	/// subscription reaches every call.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	internal class CommandService : IRemoteCommand
	{
		/// <summary>
		/// Event fires when we receive a remote command from another SourceTree process
		/// </summary>
		public event EventHandler<RemoteCommandEventArgs> OnCommandRecieved;

		/// <summary>
		/// Runs once per remote call; the handler is copied first so an unsubscribe between check
		/// and invoke cannot null it.
		/// </summary>
		public void SendCommand(string command)
		{
			EventHandler<RemoteCommandEventArgs> handler = OnCommandRecieved;
			handler?.Invoke(this, new RemoteCommandEventArgs(command));
		}
	}
}
