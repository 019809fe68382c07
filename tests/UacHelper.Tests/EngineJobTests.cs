using System;
using System.IO;
using System.Linq;
using EngineLib;
using UacHelper.SharedClasses;
using Xunit;

namespace UacHelper.Tests
{
	/// <summary>
	/// The helper's engine jobs, through the running helper with the engine stand-in
	/// </summary>
	public class EngineJobTests
	{
		private const int MbrType = 0x0C;
		/// <summary>
		/// 8 &lt;&lt; 20 = 8388608 bytes, which is 16384 sectors of 512.
		/// </summary>
		private const ulong DiskSize = 8 << 20;

		/// <summary>
		/// First sector of the device file, where the MBR and its first partition entry at offset
		/// 446 live.
		/// </summary>
		private static byte[] Mbr(HelperSession helper, string device)
		{
			return File.ReadAllBytes(Path.Combine(helper.Dir, device)).Take(512).ToArray();
		}

		[Fact]
		public void InitializationReportsRebootOnceCleanRemovedDrivers()
		{
			using (var helper = new HelperSession())
			{
				int adminRequired, rebootRequired;
				Assert.True(helper.Client.Initialization(IntPtr.Zero, out adminRequired, out rebootRequired));
				Assert.Equal(Environment.UserName == "root" ? 0 : 1, adminRequired);
				Assert.Equal(0, rebootRequired);

				bool reboot;
				// Trace: bus drivers are present, so the first CleanBUSDrivers reports a reboot
				// and the second doesn't. CleanAll then still finds the other drivers, so it
				// reports a reboot once. That pending reboot makes the final Initialization give
				// 1.
				helper.Client.CleanBUSDrivers(out reboot);
				Assert.True(reboot);
				helper.Client.CleanBUSDrivers(out reboot);
				Assert.False(reboot);
				helper.Client.CleanAll(out reboot);
				Assert.True(reboot);
				helper.Client.CleanAll(out reboot);
				Assert.False(reboot);

				helper.Client.Initialization(IntPtr.Zero, out adminRequired, out rebootRequired);
				Assert.Equal(1, rebootRequired);
			}
		}

		[Theory]
		[InlineData(true, 0)]
		[InlineData(false, 1)]
		public void CreateMbrOnVolumeInUseAsksTheUser(bool confirm, int expected)
		{
			using (var helper = new HelperSession())
			{
				// The in-use marker makes the first CreateMBR attempt fail, so the helper is
				// expected to ask the user once with Failed_VOLUME_IN_USE. A yes must clear the
				// marker and write the MBR (result 0), and a no must leave both files as they were
				// (result 1).
				File.WriteAllText(Path.Combine(helper.Dir, "E.inuse"), "");
				helper.Callback.ConfirmAnswer = confirm;

				Assert.Equal(expected, helper.Client.CreateMBR("E.img", "E", MbrType, DiskSize));

				Assert.Equal(WriteFlashResult.Failed_VOLUME_IN_USE, Assert.Single(helper.Callback.Confirmations));
				Assert.Equal(!confirm, File.Exists(Path.Combine(helper.Dir, "E.inuse")));
				Assert.Equal(confirm, File.Exists(Path.Combine(helper.Dir, "E.img")));
				if (confirm)
				{
					var mbr = Mbr(helper, "E.img");
					// Offset 450 is the type byte of the first partition entry (446 + 4).
					Assert.Equal(MbrType, mbr[450]);
					// Boot signature at bytes 510 and 511.
					Assert.Equal(new byte[] { 0x55, 0xAA }, mbr.Skip(510));
				}
			}
		}

		[Fact]
		public void CreatePartitionWritesTheFirstEntry()
		{
			using (var helper = new HelperSession())
			{
				Assert.Equal(0, helper.Client.CreateMBR("E.img", "E", MbrType, DiskSize));
				Assert.Equal(0, helper.Client.CreatePartition("E.img", "E", "USB", true, "MBR", "BIOS", "FAT32", DiskSize));

				var mbr = Mbr(helper, "E.img");
				Assert.Equal(MbrType, mbr[450]);
				// Start sector 2048 sits at 454 (446 + 8), and the length 16384 − 2048 = 14336
				// sectors sits at 458.
				Assert.Equal(2048u, BitConverter.ToUInt32(mbr, 454));
				Assert.Equal(DiskSize / 512 - 2048, BitConverter.ToUInt32(mbr, 458));
				// No volume is in use, so the helper must not ask for confirmation.
				Assert.Empty(helper.Callback.Confirmations);
			}
		}

		[Fact]
		public void SetMarkerOfBootablePartitionNeedsAnMbr()
		{
			using (var helper = new HelperSession())
			{
				// E.img doesn't exist yet, so no boot signature is found and the call fails.
				Assert.NotEqual(0, helper.Client.SetMarkerOfBootablePartition("E"));

				helper.Client.CreateMBR("E.img", "E", MbrType, DiskSize);
				Assert.Equal(0, helper.Client.SetMarkerOfBootablePartition("E"));
				// 0x80 in the entry's first byte marks the partition bootable.
				Assert.Equal(0x80, Mbr(helper, "E.img")[446]);
			}
		}

		[Fact]
		public void WrittenImageIsGrabbedBack()
		{
			using (var helper = new HelperSession())
			{
				// 200000 bytes copy as four 64 KiB chunks: three full and one of 3392 bytes.
				var image = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
				var imagePath = Path.Combine(helper.Dir, "in.iso");
				var grabbedPath = Path.Combine(helper.Dir, "out.iso");
				File.WriteAllBytes(imagePath, image);

				helper.Client.USBWriteImage("F", imagePath, "", false);
				Assert.Equal(0, helper.Callback.WaitFinish());
				Assert.Equal(image, File.ReadAllBytes(Path.Combine(helper.Dir, "F.img")));
				// Each of the four chunks calls OnProgress and OnSetProgress, giving at least 8
				// calls.
				Assert.True(helper.Callback.ProgressCalls >= 8);

				helper.Client.USBGrabImage("F", grabbedPath, false);
				Assert.Equal(0, helper.Callback.WaitFinish());
				Assert.Equal(image, File.ReadAllBytes(grabbedPath));
			}
		}

		[Fact]
		public void CancelledOrFailedCopyFinishesWithFailure()
		{
			using (var helper = new HelperSession())
			{
				var imagePath = Path.Combine(helper.Dir, "in.iso");
				File.WriteAllBytes(imagePath, new byte[200000]);
				// Cancel is checked before the first chunk is written, so the target is created
				// empty and the job ends with the negative abort code.
				helper.Callback.Canceled = 1;

				helper.Client.USBWriteImage("F", imagePath, "", false);
				Assert.True(helper.Callback.WaitFinish() < 0);
				Assert.Equal(0, new FileInfo(Path.Combine(helper.Dir, "F.img")).Length);

				// G.img doesn't exist, so the copy throws. It logs an error message and finishes
				// with the exception's negative HRESULT.
				helper.Client.USBGrabImage("G", Path.Combine(helper.Dir, "out.iso"), false);
				Assert.True(helper.Callback.WaitFinish() < 0);
				Assert.Contains(helper.Callback.Messages, m => m.StartsWith(TMediaProcessLogMessageType.mplmtError.ToString()));
			}
		}

		[Fact]
		public void CreateBootableFlashCopiesTheImageToTheDrive()
		{
			using (var helper = new HelperSession())
			{
				// 70000 bytes copy as two chunks, the second one partial.
				var image = Enumerable.Range(0, 70000).Select(i => (byte)i).ToArray();
				var imagePath = Path.Combine(helper.Dir, "boot.iso");
				File.WriteAllBytes(imagePath, image);

				Assert.True(helper.Client.CreateBootableFlash(imagePath, "H", "", BootableImageOS.osWIN, 1, 0, 0));
				Assert.Equal(0, helper.Callback.WaitFinish());
				Assert.Equal(image, File.ReadAllBytes(Path.Combine(helper.Dir, "H.img")));
				// The copy logs at least its opening "Copying" message.
				Assert.NotEmpty(helper.Callback.Messages);
			}
		}
	}
}
