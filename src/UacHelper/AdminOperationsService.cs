/*
 * A WCF service, run by the elevated helper, that performs administrator-level work for a client
 * process. The work covers driver cleanup, shell extension and file association changes, MBR and
 * partition creation, formatting through fmifs FormatEx, volume mount points, and USB image
 * writing or grabbing. Each call gets its own instance, but all instances share one lazily built
 * static engine and the static USB progress fields. Engine calls go through EnsureRunInUIThread,
 * and most methods bracket their work with RunningTasksCounter. When an operation fails, the
 * client is asked through the callback channel whether to dismount the volume; if it agrees, the
 * operation is retried once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using DiscSoft.NET.Common;
using DiscSoft.NET.Common.DSEnums;
using DiscSoft.NET.Common.Interfaces;
using DiscSoft.NET.Common.Utils;
using DiscSoft.NET.Common.WCF;
using UacHelper.SharedClasses;
using EngineLib;

namespace UacHelper
{
	/// <summary>
	/// Class that implements IAdminRequiredOperations interface
	/// </summary>
	[ServiceBehavior(
		 ConcurrencyMode = ConcurrencyMode.Multiple,
		 InstanceContextMode = InstanceContextMode.PerCall,
		 UseSynchronizationContext = false)]
	public class AdminOperationsService : BaseInterProcessCommunicationServiceWCF, IAdminRequiredOperations
	{
		/// <summary>
		/// Shared by every per-call instance. Only the DaemonEngine getter creates it, under
		/// daemonEngineLock.
		/// </summary>
		private static IDaemonProEngine daemonEngine;
		private static readonly object daemonEngineLock = new object();
		/// <summary>
		/// Command codes that FormatEx passes to formatCallBack. Only the DONE and error codes end
		/// a format; the rest are only traced.
		/// </summary>
		private enum CallbackCommand : int
		{
			PROGRESS = 0x00,		// arg1 = (0 == action started; 1 == action finished), arg3 = pointer to int 
			DONE_WITH_STRUCTURE = 0x01,		// arg1 = sizeof (FMIFS_PACKET_SUMMARY), arg3 = pointer to FMIFS_PACKET_SUMMARY
			UNKNOWN2 = 0x02,
			INCOMPATIBLE_FILE_SYSTEM = 0x03,
			UNKNOWN4 = 0x04,
			UNKNOWN5 = 0x05,
			ACCESS_DENIED = 0x06,
			MEDIA_WRITE_PROTECTED = 0x07,
			VOLUME_IN_USE = 0x08,
			CANT_QUICK_FORMAT = 0x09,
			UNKNOWNA = 0x0A,
			DONE = 0x0B,		// arg1 = FALSE means that format failed, arg3 = pointer to format success BOOLEAN
			BAD_LABEL = 0x0C,		// arg3 = NULL
			UNKNOWND = 0x0D,
			OUTPUT = 0x0E,		// arg1 = sizeof (output string), arg3 = pointer to output string
			STRUCTURE_PROGRESS = 0x0F,		// arg1 = C-L-U-S (packed byte array), arg3 = ?
			CLUSTER_SIZE_TOO_SMALL = 0x10,
			CLUSTER_SIZE_TOO_BIG = 0x11,
			VOLUME_TOO_SMALL = 0x12,
			VOLUME_TOO_BIG = 0x13,
			NO_MEDIA_IN_DRIVE = 0x14,
			UNKNOWN15 = 0x15,
			UNKNOWN16 = 0x16,
			UNKNOWN17 = 0x17,
			UNKNOWN18 = 0x18,
			CHECKDISK_PROGRESS = 0x19,		// arg3 = pointer to int, gives % complete
			UNKNOWN1A = 0x1A,
			UNKNOWN1B = 0x1B,
			UNKNOWN1C = 0x1C,
			UNKNOWN1D = 0x1D,
			UNKNOWN1E = 0x1E,
			UNKNOWN1F = 0x1F,
			READ_ONLY_MODE = 0x20,
		};

		/// <summary>
		/// Signature of the native format callback. The returned int decides whether formatting
		/// continues.
		/// </summary>
		private delegate int FormatCallBackDelegate(CallbackCommand callBackCommand, int subActionCommand, IntPtr action);
		/// <summary>
		/// Written by formatCallBack and read by Format once autoEvent is signalled, so it holds
		/// the outcome of the most recent FormatEx run on this instance.
		/// </summary>
		private WriteFlashResult _writeFlashResult;
		/// <summary>
		/// Media type passed to FormatEx. Format picks FMIFS_REMOVEABLEDISK for removable drives
		/// and this value for every other drive type.
		/// </summary>
		private const int FMIFS_HARDDISK = 0xC;
		private const int FMIFS_REMOVEABLEDISK = 0xB;
		/// <summary>
		/// Explicit callback override. While it is null, Callback falls back to the channel of the
		/// current WCF operation.
		/// </summary>
		private IWriteUsbProgressCallback _callback;
		/// <summary>
		/// Static, so every new CreateBootableFlash, USBGrabImage or USBWriteImage call replaces
		/// the progress sink of the previous one.
		/// </summary>
		private static UsbWritingProgress _usbWritingProgress;
		private const int MAX_PATH = 260;
		private static UsbPhysicalDevice _usbDevice;
		/// <summary>
		/// Lets Format block until formatCallBack reports a terminal command.
		/// </summary>
		private AutoResetEvent autoEvent = new AutoResetEvent(false);

		#region WCF functions/props

		/// <summary>
		/// Engine instance, created and initialized on first use
		/// </summary>
		public static IDaemonProEngine DaemonEngine
		{
			get
			{
				// The lock keeps two concurrent calls from both creating and initializing the
				// engine.
				lock (daemonEngineLock)
				{
					if (daemonEngine == null)
					{
						// GetDTEngine fills daemonEngine through the ref argument. Its returned
						// pointer is ignored.
						GetDTEngine(ref daemonEngine);
						EngineLib.TCheckingResultInfo pCheckingResultInfo;
						// Runs an offline activation check before initialization. The result info
						// is discarded.
						daemonEngine.CheckActivation(EngineLib.TCheckType.Offline, out pCheckingResultInfo);
						// Initializes with a zero window handle and discards the admin and reboot
						// flags. Callers that need them use the Initialization service method.
						daemonEngine.Initialization(IntPtr.Zero, out _, out _);
					}
				}

				return daemonEngine;
			}
			set
			{
				// Assigns without taking the lock. A non-null value is then returned as is,
				// without the activation check or initialization.
				daemonEngine = value;
			}
		}

		/// <summary>
		/// gracefully exit process
		/// </summary>
		public void SendShutdownCommand()
		{
			Tracer.TraceWrite("Recieved Server shutdown command");
			// Only sets the base-class flag; no running work is stopped here.
			ClosePending = true;
		}

		/// <summary>
		/// builds engine and firstinitialization
		/// </summary>
		public bool Initialization(IntPtr WndHandle, out int adminRequired, out int rebootRequired)
		{
			// There is no finally block, so the decrement runs only if the engine call returns
			// normally. The method always returns true and passes the engine's flags straight out.
			++RunningTasksCounter;
			DaemonEngine.Initialization(WndHandle, out adminRequired, out rebootRequired);

			--RunningTasksCounter;
			return true;
		}

		/// <summary>
		/// Installs UsbBus/Tape/floppy filters
		/// </summary>
		public void InstallBusService()
		{
			try
			{
				++RunningTasksCounter;
				// Blocks until the installer exits. Any exception is traced and swallowed, so the
				// caller gets no failure signal.
				RegisterService();
			}
			catch (Exception e)
			{
				Tracer.TraceWrite(" got Expected exception in InstallBusService");
				Tracer.TraceException(e, "InstallBusService");
			}
			finally
			{
				--RunningTasksCounter;
			}
		}

		/// <summary>
		/// Clean BUS Drivers
		/// </summary>
		public void CleanBUSDrivers(out bool reboot)
		{
			++RunningTasksCounter;
			DaemonEngine.CleanBUSDrivers(out int rebootDaemon);
			// The engine reports the reboot need as an int; any nonzero value becomes true.
			reboot = rebootDaemon != 0;
			--RunningTasksCounter;
		}

		/// <summary>
		/// Clean All drivers.
		/// </summary>
		public void CleanAll(out bool reboot)
		{
			++RunningTasksCounter;
			DaemonEngine.CleanALL(out int rebootDaemon);
			reboot = rebootDaemon != 0;
			--RunningTasksCounter;
		}

		/// <summary>
		/// Runs the bus service installer
		/// </summary>
		private void RegisterService()
		{
			// Starts DiscSoftBusServiceLite.exe from this assembly's directory with /service. Its
			// exit code is not checked.
			using var prs = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DiscSoftBusServiceLite.exe",
					Arguments = "/service"
				}
			};

			prs.Start();
			prs.WaitForExit();
		}
		/// <summary>
		/// Registers and Unregisters Shell Extensions
		/// </summary>
		public bool RegisterShellExtensions(bool bRegister)
		{
			// regsvr32 runs silently with /s and adds /u to unregister. For example, bRegister
			// false gives the arguments /s /u "<dir>\DTShl64.dll".
			string switchArg = "/s";

			if (!bRegister)
			{
				switchArg = "/s /u";
			}
			using var prs = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					Arguments = switchArg + " \"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DTShl64.dll" + "\"",
					FileName = "regsvr32.exe"
				}
			};

			prs.Start();
			prs.WaitForExit();
			// Success means regsvr32 exited with code 0.
			return prs.ExitCode == 0;
		}
		#endregion
		#region Settings

		public bool SetFileAssociations(List<ImageExtensionBase> listImageExtensions)
		{
			++RunningTasksCounter;
			// Holds one entry per association that was actually changed. Extensions already in the
			// requested state add nothing.
			var results = new List<bool>();
			var fileAssociationManager = DaemonEngine.GetFileAssociationManager();
			if (fileAssociationManager != null)
			{
				foreach (var imageExtension in listImageExtensions)
				{
					var prevIsAssociated = fileAssociationManager.IsFileAssociated(imageExtension.FileType);
					// Checked is mapped to the 0/1 form that IsFileAssociated returns, so the two
					// values can be compared directly.
					var res = imageExtension.Checked ? 1 : 0;
					if (prevIsAssociated != res)
					{
						// Success is any nonzero return from EnableFileAssociation.
						results.Add(Convert.ToBoolean(fileAssociationManager.EnableFileAssociation(imageExtension.FileType, res)));
					}
				}
				// 0x08000000 is the shell's association-changed event. It makes Explorer refresh
				// icons and handlers after the changes.
				SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
			}

			--RunningTasksCounter;
			// All() is true on an empty list. So the method returns true when nothing needed
			// changing or when the engine gave no association manager.
			return results.All(item => item);
		}

		#endregion
		#region MBR/PARTITION creation
		[DllImport("fmifs.dll", CharSet = CharSet.Auto)]
		private static extern void FormatEx(string pDriveRoot, int formatType, string filesystem, string label, int force, int unitSize, FormatCallBackDelegate pFormatCallBack);

		[DllImport("Shell32.dll")]
		private static extern int SHChangeNotify(Int32 wEventId, Int32 uFlags, IntPtr dwItem1, IntPtr dwItem2);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, uint cchBufferLength);

		/// <summary>
		/// Creates MBR on physical disk
		/// </summary>
		/// <param name="physicalDeviceName">device path for MediaManager</param>
		/// <param name="driveLetter">Letter of volume on device for MediaManager</param>
		/// <param name="mbrType">MBR type to be created</param>
		public int CreateMBR(string physicalDeviceName, string driveLetter, int mbrType, ulong diskSize)
		{
			int result = 0;
			IMediaManager mediaManager = null;
			++RunningTasksCounter;

			// mediaManager is captured from this lambda so the retry and re-plug steps can reuse
			// it.
			EnsureRunInUIThread(o =>
			{
				mediaManager = DaemonEngine.GetMediaManager();
				result = mediaManager.CreateMBR(physicalDeviceName, mbrType, diskSize);
			});

			// Any nonzero code is treated as volume in use. The client is asked for confirmation
			// with that reason whatever the engine's actual code was.
			if (result != 0)
			{
				bool isConfirmed = Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE);
				if (isConfirmed)
				{
					//means that it cant remove volume drive because it is in use.
					Tracer.TraceWrite("USB is in use trying to drop handles");
					EnsureRunInUIThread(o =>
					{
						if (mediaManager != null)
						{
							// The drive letter's first character is converted to sbyte; for
							// example 'E' becomes 69. A character above 127 makes Convert.ToSByte
							// throw.
							mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
							result = mediaManager.CreateMBR(physicalDeviceName, mbrType, diskSize);
						}
					});
					if (result != 0)
					{
						result = 2;
					}
				}
			}

			// After a failed creation, result is still nonzero, including the 2 set after a failed
			// retry, so the else branch turns it into 1. The caller therefore sees 0 for success,
			// 1 when the MBR was not created, and 2 when the volume could not be re-plugged.
			if (result == 0)
			{
				EnsureRunInUIThread(o =>
				{
					if (mediaManager != null)
					{
						// The volume is re-plugged so the system sees the new layout. A failure
						// here is mapped to 2 inside the lambda.
						result = mediaManager.RePlugVolume(driveLetter);
					}
					if (result != 0)
					{
						result = 2;
					}
				});
				if (result != 0)
				{
					// Same dismount-and-retry-once pattern as creation, applied to the re-plug. If
					// the client declines, result stays 2.
					bool isConfirmed = Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE);
					if (isConfirmed)
					{
						//means that it cant remove volume drive because it is in use.
						Tracer.TraceWrite("USB is in use trying to drop handles");
						EnsureRunInUIThread(o =>
						{
							if (mediaManager != null)
							{
								mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
								result = mediaManager.RePlugVolume(driveLetter);
							}
						});
						if (result != 0)
						{
							result = 2;
						}
					}
				}
			}
			else
			{
				result = 1;
			}
			--RunningTasksCounter;
			return result;
		}

		/// <summary>
		/// Creates partition
		/// </summary>
		public int CreatePartition(string physicalDeviceName, string driveLetter, string label,
			bool isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize)
		{
			int result = 0;
			IMediaManager mediaManager = null;
			++RunningTasksCounter;
			EnsureRunInUIThread(o =>
			{
				mediaManager = DaemonEngine.GetMediaManager();
				result = mediaManager.CreatePartition(physicalDeviceName, driveLetter, label, Convert.ToInt32(isWindows), partitionScheme, bootType, fileSystem, diskSize);
			});

			if (result != 0)
			{
				bool isConfirmed = Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE);
				if (isConfirmed)
				{
					//means that it cant remove volume drive because it is in use.
					Tracer.TraceWrite("USB is in use trying to drop handles");
					EnsureRunInUIThread(o =>
					{
						if (mediaManager != null)
						{
							//dismout
							mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
							result = mediaManager.CreatePartition(physicalDeviceName, driveLetter, label, Convert.ToInt32(isWindows), partitionScheme, bootType, fileSystem, diskSize);
						}
					});
					if (result != 0)
					{
						result = 2;
					}
				}
			}

			if (result == 0)
			{
				EnsureRunInUIThread(o =>
				{
					if (mediaManager != null)
					{
						//MOUNT
						result = mediaManager.RePlugVolume(driveLetter);
					}
					if (result != 0)
					{
						result = 2;
					}
				});
				if (result != 0)
				{
					bool isConfirmed = Callback.AskUserConfirmation(WriteFlashResult.Failed_VOLUME_IN_USE);
					if (isConfirmed)
					{
						//means that it cant remove volume drive because it is in use.
						Tracer.TraceWrite("USB is in use trying to drop handles");
						EnsureRunInUIThread(o =>
						{
							if (mediaManager != null)
							{
								//dismount
								mediaManager.DismountFS(Convert.ToSByte(driveLetter[0]));
								result = mediaManager.RePlugVolume(driveLetter);
							}
						});
						if (result != 0)
						{
							result = 2;
						}
					}
				}
			}
			else
			{
				result = 1;
			}

			--RunningTasksCounter;
			return result;
		}

		/// <summary>
		/// Sets partition as bootable
		/// </summary>
		public Int32 SetMarkerOfBootablePartition(string driveLetter)
		{
			int result = 0;
			++RunningTasksCounter;
			EnsureRunInUIThread(o =>
			{
				var mediaManager = DaemonEngine.GetMediaManager();
				// Returns the engine's code unchanged, with no confirmation or retry.
				result = mediaManager.SetMarkerOfBootablePartition(driveLetter);
			});
			--RunningTasksCounter;
			return result;
		}

		#endregion
		#region USB Operations

		#region Usb Format Operations

		public WriteFlashResult FormatDrive(string driveLetter, string fsType, string label, Int32 quickFormat, Int32 clusterSize)
		{
			return Format(driveLetter, fsType, label, quickFormat, clusterSize);
		}

		private WriteFlashResult Format(string driveLetter, string fsType, string label, Int32 quickFormat, Int32 clusterSize)
		{
			Tracer.TraceWrite("Starting USB Flash Formatting");
			++RunningTasksCounter;
			Tracer.TraceWrite("FileSystemType: " + fsType);
			Tracer.TraceWrite("Label: " + label);
			Tracer.TraceWrite("Cluster Size: " + clusterSize.ToString() + " 0 - means default cluster size");

			// Clears any leftover signal so that WaitOne waits for this FormatEx run.
			autoEvent.Reset();
			// Starting at Succes lets the DONE handler tell whether an error command already set a
			// more specific result.
			_writeFlashResult = WriteFlashResult.Succes;
			FormatCallBackDelegate callBackDelegate = new FormatCallBackDelegate(formatCallBack);
			// The drive type is read from DriveInfo for the given letter: removable drives get
			// FMIFS_REMOVEABLEDISK and all others FMIFS_HARDDISK.
			FormatEx(driveLetter, new DriveInfo(driveLetter).DriveType == DriveType.Removable ? FMIFS_REMOVEABLEDISK : FMIFS_HARDDISK, fsType, label, quickFormat, clusterSize, callBackDelegate);
			// Waits with no timeout, so it returns only after formatCallBack signals one of the
			// commands it handles.
			autoEvent.WaitOne();
			// Only an in-use volume is retried; every other failure is returned directly.
			if (_writeFlashResult == WriteFlashResult.Failed_VOLUME_IN_USE)
			{
				//ask user for confirm clean cache
				bool isConfirmed = Callback.AskUserConfirmation(_writeFlashResult);
				if (isConfirmed)
				{
					//means that it cant remove volume drive because it is in use.
					Tracer.TraceWrite("USB is in use trying to drop handles");
					// Dismounts the file system through the engine. The result is then reset, the
					// format is repeated with the same delegate and arguments, and the second
					// outcome is returned whatever it is.
					EnsureRunInUIThread(o => DaemonEngine.GetMediaManager().DismountFS(Convert.ToSByte(driveLetter[0])));
					_writeFlashResult = WriteFlashResult.Succes;
					FormatEx(driveLetter, new DriveInfo(driveLetter).DriveType == DriveType.Removable ? FMIFS_REMOVEABLEDISK : FMIFS_HARDDISK, fsType, label, quickFormat, clusterSize, callBackDelegate);
					autoEvent.WaitOne();
				}
			}
			--RunningTasksCounter;
			return _writeFlashResult;
		}

		private int formatCallBack(CallbackCommand callBackCommand, int subActionCommand, IntPtr action)
		{
			Tracer.TraceWrite("FormatCallbackCommand: " + callBackCommand.ToString());
			switch (callBackCommand)
			{
				case CallbackCommand.DONE:
					// For DONE, the byte at action is zero when formatting failed. A failure is
					// recorded only if no error command set a result earlier.
					if (Marshal.ReadByte(action) == 0 && _writeFlashResult == WriteFlashResult.Succes)
					{
						_writeFlashResult = WriteFlashResult.Failed;
					}
					// Every terminal case sets autoEvent, which releases Format's WaitOne.
					if (autoEvent != null)
					{
						autoEvent.Set();
					}
					break;
				case CallbackCommand.VOLUME_IN_USE:
					_writeFlashResult = WriteFlashResult.Failed_VOLUME_IN_USE;
					autoEvent.Set();
					break;
				case CallbackCommand.ACCESS_DENIED:
					_writeFlashResult = WriteFlashResult.Failed_ACCESS_DENIED;
					autoEvent.Set();
					break;
				case CallbackCommand.INCOMPATIBLE_FILE_SYSTEM:
				case CallbackCommand.MEDIA_WRITE_PROTECTED:
				case CallbackCommand.CANT_QUICK_FORMAT:
				case CallbackCommand.BAD_LABEL:
				case CallbackCommand.CLUSTER_SIZE_TOO_SMALL:
				case CallbackCommand.CLUSTER_SIZE_TOO_BIG:
				case CallbackCommand.VOLUME_TOO_SMALL:
				case CallbackCommand.VOLUME_TOO_BIG:
				case CallbackCommand.NO_MEDIA_IN_DRIVE:
				case CallbackCommand.READ_ONLY_MODE:
					_writeFlashResult = WriteFlashResult.Failed;
					autoEvent.Set();
					break;
			}

			return 1; // 1 - continue; 0 - cancel process
		}

		public IWriteUsbProgressCallback Callback
		{
			get
			{
				if(_callback == null)
				{
					// Resolves the duplex callback channel of the current WCF operation on each
					// access. This needs a current OperationContext.
					return OperationContext.Current.GetCallbackChannel<IWriteUsbProgressCallback>();
				}
				return _callback;
			}
			set
			{
				_callback = value;
			}
		}

		#endregion

		public bool CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, Int32 isUEFI, Int32 OSIndex, Int32 async)
		{
			Tracer.TraceWrite("Starting bootable flash creation");
			Tracer.TraceWrite("Image path: " + imagePath);
			Tracer.TraceWrite("USB Device letter: " + drive);

			// Nothing in this method decrements the counter; UsbWritingProgress.OnFinish does that
			// when the engine reports completion.
			++RunningTasksCounter;

			EnsureRunInUIThread(o =>
			{
				var mediaManager = DaemonEngine.GetMediaManager();
				// The new progress sink takes the client callback, so engine progress, logs,
				// cancel checks and completion reach the client.
				_usbWritingProgress = new UsbWritingProgress(Callback);
				mediaManager.CreateBootableFlash(imagePath, drive, password, os, isUEFI, OSIndex, _usbWritingProgress, _usbWritingProgress, async);
			});

			// Returns true whatever the engine did. With async nonzero, the real outcome arrives
			// later through the callback's OnFinish.
			return true;
		}

		public GenericUacOperationResult DeleteMountPoint(string mountPoint)
		{
			// Win32 failures are thrown as exceptions by the helper and reported here only as
			// Failed. No counter is touched.
			var result = GenericUacOperationResult.Success;

			try
			{
				pDeleteMountPoint(mountPoint);
			}
			catch (Exception)
			{
				result = GenericUacOperationResult.Failed;
			}

			return result;
		}

		public GenericUacOperationResult AddMountPoint(string volumeName, string mountPoint)
		{
			var result = GenericUacOperationResult.Success;

			try
			{
				pAddMountPoint(volumeName, mountPoint);
			}
			catch (Exception)
			{
				result = GenericUacOperationResult.Failed;
			}

			return result;
		}

		private void pDeleteMountPoint(string mountPoint)
		{
			if (!DeleteVolumeMountPoint(mountPoint))
			{
				// Turns the last Win32 error into an HRESULT and throws the matching exception.
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}

		[DllImport("kernel32.dll")]
		static extern bool SetVolumeMountPoint(
			string lpszVolumeMountPoint,
			string lpszVolumeName
			);

		private void pAddMountPoint(string volumeName, string mountPoint)
		{
			// SetVolumeMountPoint needs a trailing backslash, so for example C:\Mnt\Usb becomes
			// C:\Mnt\Usb\. An empty string yields '\0' from LastOrDefault and becomes a single
			// backslash.
			if (mountPoint.LastOrDefault() != '\\')
			{
				mountPoint += "\\";
			}

			if (!SetVolumeMountPoint(mountPoint, volumeName))
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}

		[DllImport("kernel32.dll")]
		static extern bool DeleteVolumeMountPoint(string lpszVolumeMountPoint);

		/// <summary>
		/// Adapter passed to the engine as both log handler and progress sink. It forwards events
		/// to the WCF client callback, reports a single stage, and gets cancellation by polling the
		/// client.
		/// </summary>
		public class UsbWritingProgress : IMediaProcessLogHandler, IProgressEvents
		{
			public int IsCanceling
			{
				get
				{
					// Serializes cancel queries to the client. A null Callback counts as not
					// canceled (0).
					lock (_isCancelLock)
					{
						int res = 0;
						if (Callback != null)
						{
							res = Callback.GetIsCanceled();
						}
						return res;
					}
				}
			}

			public IWriteUsbProgressCallback Callback { get; set; }
			private readonly object _isCancelLock = new object();
			public UsbWritingProgress(IWriteUsbProgressCallback callback)
			{
				Callback = callback;
			}

			#region IMediaProcessLogHandler Members

			public void OnBurnMessage(string Message, TMediaProcessLogMessageType MessageType)
			{
				Callback.OnBurnMessage(Message, MessageType);
			}

			#endregion

			#region IProgressEvents

			public void OnSetProgress(double nPercent)
			{
				Callback.OnSetProgress(nPercent);
			}

			public void GetIsCanceled(out int pbIsCanceled)
			{
				pbIsCanceled = IsCanceling;
			}

			public void OnFinish(int hrResult)
			{
				Callback.OnFinish(hrResult);
				// RunningTasksCounter is used here without an outer instance, so it is static and
				// shared. This decrement balances the increment made by the method that started
				// the USB operation.
				--RunningTasksCounter;
			}

			public void SetMaxStages(int nMaxStages)
			{
				// The engine's stage count is ignored; the client is always told one stage, and
				// GetMaxStages and GetCurrentStage answer 1 as well.
				Callback.SetMaxStages(1);
			}

			public void SetCurrentStage(int nStage)
			{
				Callback.SetCurrentStage(1);
			}

			public void GetMaxStages(out int pnMaxStages)
			{
				pnMaxStages = 1;
			}

			public void GetCurrentStage(out int pnStage)
			{
				pnStage = 1;
			}

			public void OnProgress(long nCurrentSector, long nTotalPos)
			{
				Callback.OnProgress(nCurrentSector, nTotalPos);
			}

			public void OnCheckCancel(out int pvbIsCancel)
			{
				pvbIsCancel = IsCanceling;
			}

			public void OnSetLogEvent(string bsLogEvent)
			{
				Callback.OnSetLogEvent(bsLogEvent);
			}

			/// <summary>
			/// Buffer status and message boxes are dropped. OnMessageEdit answers with empty text
			/// and bRet 0.
			/// </summary>
			public void OnSetBuferStatus(int nPercent)
			{
			}

			public void OnMessageBox(string Message, int MessageType)
			{
			}

			public void OnMessageEdit(string Caption, string Label, out string Text, int TextSize, string ImageFile, int IsPassword, out int bRet)
			{
				bRet = 0;
				Text = "";
			}

			#endregion
		}

		/// <summary>
		/// The counter incremented here is decremented in UsbWritingProgress.OnFinish. The fourth
		/// engine argument is passed as a fixed 1, and async is sent as 1 or 0.
		/// </summary>
		public void USBGrabImage(string discLetter, string fileName, bool async)
		{
			++RunningTasksCounter;
			EnsureRunInUIThread(o =>
			{
				_usbWritingProgress = new UsbWritingProgress(Callback);
				_usbDevice = new UsbPhysicalDevice(discLetter);
				DaemonEngine.GetMediaManager().USBGrabImage(_usbDevice, _usbWritingProgress, fileName, 1, async ? 1 : 0);
			});
		}

		public void USBWriteImage(string discLetter, string fileName, string password, Boolean async)
		{
			// Same pattern as USBGrabImage. The counter is balanced by OnFinish, and the static
			// device and progress fields are replaced.
			++RunningTasksCounter;
			EnsureRunInUIThread(o =>
			{
				_usbWritingProgress = new UsbWritingProgress(Callback);
				_usbDevice = new UsbPhysicalDevice(discLetter);
				DaemonEngine.GetMediaManager().USBWriteImage(_usbDevice, _usbWritingProgress, fileName, password, async ? 1 : 0);
			});
		}

		#endregion

		/// <summary>
		/// Ensures execution of the given action in UI (STA) thread. This call is blocking, i.e. returns only when the action finishes.
		/// </summary>
		/// <param name="action"></param>
		/// <param name="stateParameter"></param>
		private void EnsureRunInUIThread(SendOrPostCallback action, object stateParameter = null)
		{
			// Send blocks until the action has run on the context's thread. Without a context, the
			// action runs inline on the calling thread.
			if (SynchronizationContext != null)
			{
				SynchronizationContext.Send(action, stateParameter);
			}
			else //if there is no synchronization context just invoke the action, code architecture garantees thread safety
			{
				action(stateParameter);
			}
		}

		/// <summary>
		/// Minimal device that carries only a drive letter. Vendor and model are empty strings, and
		/// any other member throws NotSupportedException.
		/// </summary>
		public class UsbPhysicalDevice : IPhysicalDevice
		{
			private Char _letter;
			public UsbPhysicalDevice(string letter)
			{
				// Keeps only the first character, so "E:\" gives 'E'. An empty string throws.
				_letter = letter[0];
			}
			public sbyte GetLetter()
			{
				// Casts the letter's character code to sbyte, so 'E' gives 69.
				return (sbyte)_letter;
			}

			public string GetVendor()
			{
				return "";
			}

			public string GetModel()
			{
				return "";
			}

			public string GetSysName()
			{
				throw new NotSupportedException();
			}

			public IDeviceInfo GetDeviceInfo(int pSkipMediaInfo)
			{
				throw new NotSupportedException();
			}

			public string GetDeviceId()
			{
				throw new NotSupportedException();
			}

			public TypeDeviceState GetState()
			{
				throw new NotSupportedException();
			}

			public void RefreshDeviceInfo(int pForce)
			{
				throw new NotSupportedException();
			}

			public string GetId()
			{
				throw new NotSupportedException();
			}

			public string GetRevision()
			{
				throw new NotSupportedException();
			}

			public string GetVolumeName()
			{
				throw new NotSupportedException();
			}

			public int GetTargetId()
			{
				throw new NotSupportedException();
			}

			public int GetPortNumber()
			{
				throw new NotSupportedException();
			}

			public int GetPathId()
			{
				throw new NotSupportedException();
			}

			public int GetLun()
			{
				throw new NotSupportedException();
			}

			public IStringList GetSymLinks()
			{
				throw new NotSupportedException();
			}

			public string GetMediaLabel()
			{
				throw new NotSupportedException();
			}

			public TDeviceTypes GetType()
			{
				throw new NotSupportedException();
			}

			public string GetDriverName()
			{
				throw new NotSupportedException();
			}

			public int HasSCSIAddress()
			{
				throw new NotSupportedException();
			}

			public void Eject()
			{
				throw new NotSupportedException();
			}

			public void Load()
			{
				throw new NotSupportedException();
			}

			public int IsDeviceInfoUpToDate()
			{
				throw new NotSupportedException();
			}

			public void RetrieveAutorunIcon(out IntPtr phIcon)
			{
				throw new NotSupportedException();
			}

			public int IsPhysicalATAPIDevice()
			{
				throw new NotSupportedException();
			}
		}

		[DllImport("engine.dll")]
		static extern IntPtr GetDTEngine(ref IDaemonProEngine pDaemonEngine);
	}
}
