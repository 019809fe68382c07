/*
 * Unit tests of MessageUtils, the source of severity and text for file-transfer log entries. A
 * nonzero error code outranks a warning in the severity. Warning codes map to string-table texts,
 * with an empty string for an unknown code. The combined text falls back to the warning only when
 * the error code is zero.
 */
using ToastNotificationControl.Utils;
using ToastNotificationControl.ViewModels;
using Xunit;

namespace ToastNotificationControl.Tests
{
	/// <summary>
	/// The texts and types that the task toasts give their log entries, read from the library's
	/// string table (MessageUtils loads under Mono without WPF)
	/// </summary>
	public class MessageUtilsTests
	{
		[Fact]
		public void AnErrorWinsOverAWarning()
		{
			// Error 3 with warning 1 gives Error, error 0 with warning 1 gives Warning, and error
			// alone at 0 gives NoError.
			Assert.Equal(TaskVM.LogEntry.ErrorType.Error, MessageUtils.GetFileTransferErrorType(3, 1));
			Assert.Equal(TaskVM.LogEntry.ErrorType.Warning, MessageUtils.GetFileTransferErrorType(0, 1));
			Assert.Equal(TaskVM.LogEntry.ErrorType.NoError, MessageUtils.GetFileTransferErrorType(0));
		}

		[Fact]
		public void WarningTextsComeFromTheStringTable()
		{
			Assert.Equal("Transferred", MessageUtils.GetFileTransferWarningText(0));
			Assert.Equal("The path is not valid", MessageUtils.GetFileTransferWarningText(1));
			Assert.Equal("The file was not found or could not be read", MessageUtils.GetFileTransferWarningText(2));
			// Codes 2 and 3 are NotFounndErr and FileReadErr in DTWarning's order and share one
			// text.
			Assert.Equal(MessageUtils.GetFileTransferWarningText(2), MessageUtils.GetFileTransferWarningText(3));
			Assert.Equal("", MessageUtils.GetFileTransferWarningText(99));
		}

		[Fact]
		public void ErrorTextFallsBackToTheWarningWithoutAnError()
		{
			Assert.Equal("The path is not valid", MessageUtils.GetFileTransferErrWarnText(0, 1));
			Assert.Equal("Transfer failed with error 5", MessageUtils.GetFileTransferErrWarnText(5, 1));
			// With the third argument set, the sender-side wording is expected for the same error
			// code.
			Assert.Equal("The sender failed with error 5", MessageUtils.GetFileTransferErrWarnText(5, 0, true));
		}
	}
}
