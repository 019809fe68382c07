using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using DiscSoft.NET.Common.WCF;
using UacHelper.SharedClasses;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UacHelper.Tests
{
	/// <summary>
	/// Starts the helper as the stand-in start does, through DTUacHelperApp.Main on a thread, with
	/// the stand-in's devices in a new folder, and connects one duplex client over the Mono binding
	/// (Mono's net.tcp listener may stall on a later session, so each helper serves one)
	/// </summary>
	public sealed class HelperSession : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		public readonly ClientCallback Callback = new ClientCallback();
		public readonly IAdminRequiredOperations Client;
		private readonly Thread _main = new Thread(() => EngineStandIn.Program.Main(new string[0])) { IsBackground = true };
		private readonly DuplexChannelFactory<IAdminRequiredOperations> _factory;

		public HelperSession()
		{
			Directory.CreateDirectory(Dir);
			Environment.SetEnvironmentVariable("ENGINE_STANDIN_DIR", Dir);
			_main.Start();
			_factory = new DuplexChannelFactory<IAdminRequiredOperations>(new InstanceContext(Callback),
				new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + UacHelperBaseApp.MonoTcpPort + "/DT10UACPipe");
			for (int i = 0; Client == null; i++)
			{
				try
				{
					Client = _factory.CreateChannel();
				}
				catch (Exception) when (i < 100)
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Sends the shutdown command and returns whether Main returned
		/// </summary>
		public bool Shutdown()
		{
			Client.SendShutdownCommand();
			((IClientChannel)Client).Abort();
			_factory.Abort();
			return _main.Join(30000);
		}

		public void Dispose()
		{
			if (_main.IsAlive)
			{
				Shutdown();
			}
			Directory.Delete(Dir, true);
		}
	}
}
