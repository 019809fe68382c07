// Stand-in for the disc engine's media manager, part of the engine stand-in; not the engine itself.
// Drive letter X is the file X.img in StandInEngine.Dir, a physical device name is a file name there
// whose volume is its first letter, and volume X is in use while X.inuse exists there.
using System;
using System.IO;
using System.Threading;
using EngineLib;

namespace EngineStandIn
{
	public class StandInMediaManager : IMediaManager
	{
		private const int ChunkSize = 64 * 1024;
		private const int SectorSize = 512;
		private const int PartitionEntry = 446;
		private const int E_ABORT = unchecked((int)0x80004004);

		private static string PathOf(string name)
		{
			return Path.Combine(StandInEngine.Dir, name);
		}

		private static string DevicePath(char letter)
		{
			return PathOf(letter + ".img");
		}

		private static bool InUse(char letter)
		{
			return File.Exists(PathOf(letter + ".inuse"));
		}

		private static void WriteAt(string path, int offset, byte[] data)
		{
			using (var device = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
			{
				device.Position = offset;
				device.Write(data, 0, data.Length);
			}
		}

		public int CreateMBR(string physicalDeviceName, int mbrType, ulong diskSize)
		{
			if (InUse(physicalDeviceName[0]))
			{
				return 1;
			}

			var mbr = new byte[SectorSize];
			mbr[PartitionEntry + 4] = (byte)mbrType;
			mbr[510] = 0x55;
			mbr[511] = 0xAA;
			WriteAt(PathOf(physicalDeviceName), 0, mbr);
			return 0;
		}

		/// <summary>
		/// Writes the first partition entry: not bootable, the type byte left as CreateMBR set it,
		/// starting at sector 2048 and filling the disk
		/// </summary>
		public int CreatePartition(string physicalDeviceName, string driveLetter, string label, int isWindows, string partitionScheme, string bootType, string fileSystem, ulong diskSize)
		{
			if (InUse(driveLetter[0]))
			{
				return 1;
			}

			const uint start = 2048;
			ulong sectors = diskSize / SectorSize;
			using (var device = new FileStream(PathOf(physicalDeviceName), FileMode.OpenOrCreate, FileAccess.Write))
			{
				device.Position = PartitionEntry;
				device.WriteByte(0);
				device.Position = PartitionEntry + 8;
				device.Write(BitConverter.GetBytes(start), 0, 4);
				device.Write(BitConverter.GetBytes((uint)(sectors > start ? sectors - start : 0)), 0, 4);
			}
			return 0;
		}

		public int SetMarkerOfBootablePartition(string driveLetter)
		{
			var path = DevicePath(driveLetter[0]);
			var mbr = new byte[SectorSize];
			if (File.Exists(path))
			{
				using (var device = File.OpenRead(path))
				{
					device.Read(mbr, 0, SectorSize);
				}
			}

			if (mbr[510] != 0x55 || mbr[511] != 0xAA)
			{
				return 1;
			}

			WriteAt(path, PartitionEntry, new byte[] { 0x80 });
			return 0;
		}

		public int RePlugVolume(string driveLetter)
		{
			return InUse(driveLetter[0]) ? 1 : 0;
		}

		public void DismountFS(sbyte letter)
		{
			File.Delete(PathOf((char)letter + ".inuse"));
		}

		public void CreateBootableFlash(string imagePath, string drive, string password, BootableImageOS os, int isUEFI, int OSIndex, IMediaProcessLogHandler pLogHandler, IProgressEvents pEvents, int async)
		{
			Start(imagePath, DevicePath(drive[0]), pLogHandler, pEvents, async);
		}

		public void USBGrabImage(IPhysicalDevice pDevice, IProgressEvents pEvents, string fileName, int nMode, int async)
		{
			Start(DevicePath((char)pDevice.GetLetter()), fileName, pEvents as IMediaProcessLogHandler, pEvents, async);
		}

		public void USBWriteImage(IPhysicalDevice pDevice, IProgressEvents pEvents, string fileName, string password, int async)
		{
			Start(fileName, DevicePath((char)pDevice.GetLetter()), pEvents as IMediaProcessLogHandler, pEvents, async);
		}

		private static void Start(string source, string target, IMediaProcessLogHandler log, IProgressEvents events, int async)
		{
			if (async != 0)
			{
				new Thread(() => Copy(source, target, log, events)) { IsBackground = true }.Start();
			}
			else
			{
				Copy(source, target, log, events);
			}
		}

		/// <summary>
		/// Copies chunk by chunk, reporting progress and asking for cancel between chunks; ends with
		/// OnFinish(0), E_ABORT when cancelled, or the failure's HRESULT
		/// </summary>
		private static void Copy(string source, string target, IMediaProcessLogHandler log, IProgressEvents events)
		{
			int result = 0;
			try
			{
				log.OnBurnMessage("Copying " + source + " to " + target, TMediaProcessLogMessageType.mplmtInformation);
				using (var input = File.OpenRead(source))
				using (var output = File.Create(target))
				{
					var buffer = new byte[ChunkSize];
					long done = 0;
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						int cancel;
						events.OnCheckCancel(out cancel);
						if (cancel != 0)
						{
							log.OnBurnMessage("Cancelled", TMediaProcessLogMessageType.mplmtWarning);
							result = E_ABORT;
							break;
						}

						output.Write(buffer, 0, read);
						done += read;
						events.OnProgress(done / SectorSize, input.Length / SectorSize);
						events.OnSetProgress(100.0 * done / input.Length);
					}
				}
			}
			catch (Exception e)
			{
				log.OnBurnMessage(e.Message, TMediaProcessLogMessageType.mplmtError);
				result = e.HResult;
			}

			events.OnFinish(result);
		}
	}
}
