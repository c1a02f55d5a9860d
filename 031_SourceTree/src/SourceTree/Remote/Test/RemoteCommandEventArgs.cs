/*
 * Carries one received command string, fixed at construction, to event handlers.
 */
using System;

namespace SourceTree.Remote.Test
{
	public class RemoteCommandEventArgs : EventArgs
	{
		public string Command { get; }

		public RemoteCommandEventArgs(string command)
		{
			Command = command;
		}
	}
}
