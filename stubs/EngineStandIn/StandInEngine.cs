// Stand-in for the disc engine (engine.dll), a host that can't be had here; not the engine itself.
// Devices are files in the folder named by ENGINE_STANDIN_DIR (else the working directory).
using System;
using System.Collections.Generic;
using System.IO;
using EngineLib;

namespace EngineStandIn
{
	public class StandInEngine : IDaemonProEngine, IFileAssociationManager
	{
		private readonly StandInMediaManager _mediaManager = new StandInMediaManager();
		private readonly HashSet<SupportedFileType> _associations = new HashSet<SupportedFileType>();
		private bool _busDrivers = true;
		private bool _otherDrivers = true;
		private bool _rebootPending;

		public static string Dir
		{
			get { return Environment.GetEnvironmentVariable("ENGINE_STANDIN_DIR") ?? Directory.GetCurrentDirectory(); }
		}

		public void CheckActivation(TCheckType checkType, out TCheckingResultInfo pCheckingResultInfo)
		{
			pCheckingResultInfo = new TCheckingResultInfo();
		}

		public void Initialization(IntPtr WndHandle, out int pAdminRequired, out int pRebootRequired)
		{
			pAdminRequired = Environment.UserName == "root" ? 0 : 1;
			pRebootRequired = _rebootPending ? 1 : 0;
		}

		public void CleanBUSDrivers(out int pReboot)
		{
			pReboot = _busDrivers ? 1 : 0;
			_rebootPending |= _busDrivers;
			_busDrivers = false;
		}

		public void CleanALL(out int pReboot)
		{
			pReboot = _busDrivers || _otherDrivers ? 1 : 0;
			_rebootPending |= pReboot != 0;
			_busDrivers = _otherDrivers = false;
		}

		public IMediaManager GetMediaManager()
		{
			return _mediaManager;
		}

		public IFileAssociationManager GetFileAssociationManager()
		{
			return this;
		}

		public int IsFileAssociated(SupportedFileType fileType)
		{
			lock (_associations) return _associations.Contains(fileType) ? 1 : 0;
		}

		public int EnableFileAssociation(SupportedFileType fileType, int enable)
		{
			lock (_associations)
			{
				if (enable != 0)
				{
					_associations.Add(fileType);
				}
				else
				{
					_associations.Remove(fileType);
				}
			}
			return 1;
		}
	}
}
