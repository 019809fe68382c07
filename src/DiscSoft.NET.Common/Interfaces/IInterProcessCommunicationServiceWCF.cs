using System.ServiceModel;

namespace DiscSoft.NET.Common.Interfaces
{
	/// <summary>
	/// Base of the contracts that a helper process serves to its client app
	/// </summary>
	[ServiceContract]
	public interface IInterProcessCommunicationServiceWCF
	{
	}
}
