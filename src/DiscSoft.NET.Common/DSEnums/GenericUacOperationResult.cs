/*
 * Two-valued operation outcome: Success or Failed.
 */
namespace DiscSoft.NET.Common.DSEnums
{
	public enum GenericUacOperationResult
	{
		Success,
		Failed
	}
}
