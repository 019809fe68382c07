/*
 * Declares three value types laid out in declaration order with 8-byte packing for COM interop,
 * with every string marshalled as a BSTR. The shared TypeIdentifier scope lets the runtime treat
 * each one as equivalent to an interop type with the same scope and name.
 */
using System.Runtime.InteropServices;

namespace ElriNex
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("6FE0FCBC-62C7-463B-9774-338B026FF43E", "ElriNex.TBackupTaskBaseInfo")]
	public struct TBackupTaskBaseInfo
	{

		[MarshalAs(UnmanagedType.BStr)]
		public string bsId;

		[MarshalAs(UnmanagedType.BStr)]
		public string bsDestDevId;

		[MarshalAs(UnmanagedType.BStr)]
		public string bsSourceDevId;

	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("6FE0FCBC-62C7-463B-9774-338B026FF43E", "ElriNex.TTaskIdent")]
	public struct TTaskIdent
	{

		/// <summary>
		/// An int task id paired with a device id string; CancelTask receives both together as one
		/// value.
		/// </summary>
		public int taskId;

		[MarshalAs(UnmanagedType.BStr)]
		public string bsDevId;

	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[TypeIdentifier("6FE0FCBC-62C7-463B-9774-338B026FF43E", "ElriNex.TTaskProgressInfo")]
	public struct TTaskProgressInfo
	{

		public ulong filesNumb;

		public ulong taskSize;

		public ulong currentFileNumb;

		public ulong speedBytesSec;

		public int percentage;

		[MarshalAs(UnmanagedType.BStr)]
		public string bsCurrFilePath;

		[MarshalAs(UnmanagedType.BStr)]
		public string bsCurrFileName;

	}
}
