/*
 * Maps numeric file-transfer error and warning codes to a log severity and to display text. A
 * nonzero error code always wins. Only when the error code is zero does the warning code decide
 * the result.
 */
using System.Text;
using System.Windows;
using JalraLia.NET.Common.Localization;
using DotNetCommon.Utils.FileTransfer;
using static ElriNex.FileTransfer;
using ToastNotificationControl.ViewModels;

// ReSharper disable once CheckNamespace
namespace ToastNotificationControl.Utils
{
    public class MessageUtils
    {
        /// <summary>
        /// Examples: (0, 0) gives NoError, (0, 3) gives Warning, and (5, 0) or (5, 3) give Error,
        /// because Error is the starting value and is only replaced when errId is zero.
        /// </summary>
        public static TaskVM.LogEntry.ErrorType GetFileTransferErrorType(int errId, int warnId = 0)
        {
            var result = TaskVM.LogEntry.ErrorType.Error;
            if (errId == 0)
            {
                if (warnId == 0)
                {
                    result = TaskVM.LogEntry.ErrorType.NoError;
                }
                else
                {
                    result = TaskVM.LogEntry.ErrorType.Warning;
                }
            }

            return result;
        }

        public static string GetFileTransferWarningText(int warnId, bool isSenderError = false)
        {
            switch ((DTWarning)warnId)
            {
                case DTWarning.Ok:
                    return DTLocalization.GetString(6311);

                case DTWarning.PathErr:
                    return DTLocalization.GetString(6317);

                // These two warning codes share one localized string.
                case DTWarning.NotFounndErr:
                case DTWarning.FileReadErr:
                    return DTLocalization.GetString(6319);

                // Unlisted warning codes yield an empty string rather than a fallback message.
                default:
                    return "";
            }
        }

        public static string GetFileTransferErrWarnText(int errId, int warnId, bool isSenderError = false)
        {
            if (errId == 0)
            {
                return GetFileTransferWarningText(warnId, isSenderError);
            }

            // Nonzero codes are cast to DTError and resolved by FileTransferHelper with an empty
            // device name.
            return FileTransferHelper.GetErrorText((DTError)errId, "", isSenderError);
        }

    }
}
