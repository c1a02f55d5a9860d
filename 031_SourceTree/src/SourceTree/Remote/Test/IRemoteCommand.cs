/*
 * Defines the one-string operation that client and listener share.
 */
using System.ServiceModel;

namespace SourceTree.Remote.Test
{
	[ServiceContract(Namespace = "http://SourceTree.com/Command")]
	internal interface IRemoteCommand
	{
		[OperationContract]
		void SendCommand(string command);
	}
}
