/*
 * Sends each admin job through its own helper session and checks the job's result, then checks its
 * effect in the session's log file, in the engine's file associations, or on the file system.
 * Sessions never overlap, since the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DiscSoft.NET.Common.DSEnums;
using EngineLib;
using UacHelper.SharedClasses;
using Xunit;

namespace UacHelper.Tests
{
	/// <summary>
	/// The helper's jobs that call Windows DLLs and programs, through the running helper with the
	/// Windows-call stand-ins beside it and regsvr32.exe on its PATH
	/// </summary>
	public class WindowsCallTests
	{
		/// <summary>
		/// Puts the test output folder first on PATH, so programs placed there win over same-named
		/// programs later on PATH; a static constructor runs once, before this class first starts a
		/// helper.
		/// </summary>
		static WindowsCallTests()
		{
			Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
		}

		/// <summary>
		/// Runs readlink on the path and returns the link target without its trailing newline;
		/// readlink must be on PATH.
		/// </summary>
		private static string ReadLink(string path)
		{
			var readlink = Process.Start(new ProcessStartInfo("readlink", path) { UseShellExecute = false, RedirectStandardOutput = true });
			return readlink.StandardOutput.ReadToEnd().TrimEnd('\n');
		}

		/// <summary>
		/// File.ReadAllText throws if no job has written the log yet.
		/// </summary>
		private static string Log(HelperSession helper)
		{
			return File.ReadAllText(Path.Combine(helper.Dir, "stand-in.log"));
		}

		[Fact]
		public void FormatDriveAnswersFromTheFormatCallback()
		{
			using (var helper = new HelperSession())
			{
				// Only NTFS with a zero last argument succeeds; another file system or a nonzero
				// last argument gives Failed.
				Assert.Equal(WriteFlashResult.Succes, helper.Client.FormatDrive("/", "NTFS", "DATA", 1, 0));
				Assert.Equal(WriteFlashResult.Failed, helper.Client.FormatDrive("/", "ext4", "DATA", 1, 0));
				Assert.Equal(WriteFlashResult.Failed, helper.Client.FormatDrive("/", "NTFS", "DATA", 1, 1000));
			}
		}

		[Fact]
		public void SetFileAssociationsTurnsAssociationsOnAndOff()
		{
			using (var helper = new HelperSession())
			{
				var iso = new ImageExtensionBase { FileType = SupportedFileType.sftISO, Checked = true };
				var mds = new ImageExtensionBase { FileType = SupportedFileType.sftMDS, Checked = true };
				Assert.True(helper.Client.SetFileAssociations(new List<ImageExtensionBase> { iso, mds }));
				iso.Checked = false;
				Assert.True(helper.Client.SetFileAssociations(new List<ImageExtensionBase> { iso, mds }));

				// Main runs on a thread in this process, so the service's engine can be read
				// directly.
				var associations = AdminOperationsService.DaemonEngine.GetFileAssociationManager();
				// ISO was unchecked by the second call and reads 0, while MDS stays at 1.
				Assert.Equal(0, associations.IsFileAssociated(SupportedFileType.sftISO));
				Assert.Equal(1, associations.IsFileAssociated(SupportedFileType.sftMDS));
			}
		}

		[Fact]
		public void RegisterShellExtensionsRunsRegsvr32()
		{
			using (var helper = new HelperSession())
			{
				Assert.True(helper.Client.RegisterShellExtensions(true));
				Assert.True(helper.Client.RegisterShellExtensions(false));

				// The base folder loses its trailing slash before a backslash is added, so /out/
				// gives /out\DTShl64.dll. The log holds one line per call, in call order, and
				// unregistering adds /u.
				var dll = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "\\DTShl64.dll";
				Assert.Equal("regsvr32.exe /s " + dll + "\nregsvr32.exe /s /u " + dll + "\n", Log(helper));
			}
		}

		[Fact]
		public void InstallBusServiceRunsTheInstaller()
		{
			using (var helper = new HelperSession())
			{
				helper.Client.InstallBusService();
				Assert.Equal("DiscSoftBusServiceLite.exe /service\n", Log(helper));
			}
		}

		[Fact]
		public void MountPointIsAddedOnceAndDeleted()
		{
			using (var helper = new HelperSession())
			{
				// The mount point sits in the session folder, so Dispose removes it with the
				// folder.
				var mountPoint = Path.Combine(helper.Dir, "mnt");
				const string volume = "/dev/disk/by-id/usb-volume";

				Assert.Equal(GenericUacOperationResult.Success, helper.Client.AddMountPoint(volume, mountPoint));
				Assert.Equal(volume, ReadLink(mountPoint));
				// A second add over an existing link fails and does not replace it.
				Assert.Equal(GenericUacOperationResult.Failed, helper.Client.AddMountPoint(volume, mountPoint));

				// A trailing backslash, as in a Windows path, still finds the link. A second
				// delete fails.
				Assert.Equal(GenericUacOperationResult.Success, helper.Client.DeleteMountPoint(mountPoint + "\\"));
				Assert.False(File.Exists(mountPoint) || Directory.Exists(mountPoint));
				Assert.Equal(GenericUacOperationResult.Failed, helper.Client.DeleteMountPoint(mountPoint + "\\"));
			}
		}
	}
}
