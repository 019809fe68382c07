using System;
using System.ServiceModel;
using System.Threading;
using DiscSoft.NET.Common.Utils;

namespace DiscSoft.NET.Common.WCF
{
	/// <summary>
	/// Hosts the helper's WCF service until the client sends the shutdown command and no task runs
	/// </summary>
	public abstract class UacHelperBaseApp
	{
		/// <summary>
		/// Port of the net.tcp endpoint used under Mono, whose net.pipe channels can't be created
		/// </summary>
		public const int MonoTcpPort = 8737;

		public abstract string WCF_MODE_MUTEX_NAME { get; }
		protected abstract string PIPE_NAME { get; }
		protected abstract Type ServiceType { get; }
		protected abstract Type ServiceInterfaceType { get; }
		protected abstract int WaitTimeout { get; }

		public void Run()
		{
			bool createdNew;
			using (var mutex = new Mutex(true, WCF_MODE_MUTEX_NAME, out createdNew))
			{
				if (!createdNew)
				{
					Tracer.TraceWrite("Another helper already runs");
					return;
				}

				BaseInterProcessCommunicationServiceWCF.ClosePending = false;
				var host = new ServiceHost(ServiceType);
				if (Type.GetType("Mono.Runtime") != null)
				{
					host.AddServiceEndpoint(ServiceInterfaceType, new NetTcpBinding(SecurityMode.None),
						"net.tcp://localhost:" + MonoTcpPort + "/" + PIPE_NAME);
				}
				else
				{
					host.AddServiceEndpoint(ServiceInterfaceType, new NetNamedPipeBinding(),
						"net.pipe://localhost/" + PIPE_NAME);
				}

				host.Open();
				Tracer.TraceWrite("Service host opened");
				while (!BaseInterProcessCommunicationServiceWCF.ClosePending || BaseInterProcessCommunicationServiceWCF.RunningTasksCounter > 0)
				{
					Thread.Sleep(WaitTimeout);
				}

				host.Close();
				Tracer.TraceWrite("Service host closed");
				mutex.ReleaseMutex();
			}
		}
	}
}
