// Start of the helper with the engine stand-in in place of engine.dll.
using UacHelper;

namespace EngineStandIn
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			AdminOperationsService.DaemonEngine = new StandInEngine();
			DTUacHelperApp.Main(args);
		}
	}
}
