/*
 * Entry point of the helper process. It supplies UacHelperBaseApp with its mutex and pipe names,
 * with AdminOperationsService as the service exposed under IAdminRequiredOperations, and with a
 * 10000 ms wait timeout, then calls Run.
 */
using System;
using DiscSoft.NET.Common.WCF;
using UacHelper.SharedClasses;

namespace UacHelper
{
	public class DTUacHelperApp : UacHelperBaseApp
	{
		public override string WCF_MODE_MUTEX_NAME
		{
			get { return "DT10UACMutex"; }
		}

		protected override string PIPE_NAME
		{
			get { return "DT10UACPipe"; }
		}

		protected override Type ServiceType
		{
			get { return typeof(AdminOperationsService); }
		}

		protected override Type ServiceInterfaceType
		{
			get { return typeof(IAdminRequiredOperations); }
		}

		protected override int WaitTimeout
		{
			get { return 10000; } //10 seconds
		}

		public static void Main(string[] args)
		{
			var app = new DTUacHelperApp();
			app.Run();
		}
	}
}
