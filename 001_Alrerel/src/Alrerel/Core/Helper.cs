/*
 * Shared static helpers that report failures to App Center Crashes rather than throwing, write log
 * entries through a file logging service, and show retry confirmation dialogs. Both services are
 * taken from the Splat locator once, when the class is first touched, so they must be registered
 * before any helper is called.
 */
using System;
using Splat;
using System.Threading.Tasks;
using System.Collections.Generic;

using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;

using Alrerel.Core.Interfaces;

namespace Alrerel.Core
{
    public static class Helper
    {
        private static readonly ILogsFileService logsFileService;
        private static readonly IUserDialogs userDialog;

        /// <summary>
        /// Runs once per app domain, so services registered with the locator after this point are
        /// never picked up.
        /// </summary>
        static Helper()
        {
            logsFileService = Splat.Locator.Current.GetService<ILogsFileService>();
            userDialog = Splat.Locator.Current.GetService<IUserDialogs>();
        }

        /// <summary>
        /// Awaits the task and turns any exception, cancellation included, into a tracked error
        /// plus default(T), so a failing task yields null or zero instead of faulting its caller.
        /// </summary>
        public static async Task<T> TaskForWhenAllDone<T>(this Task<T> task, string tag = "WhenAllDone")
        {
            try
            {
                return await task;
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    { "Tag" , tag},
                    { "Type" , typeof(T).Name}
                };

                Crashes.TrackError(ex, properties);
                return default(T);
            }
        }

        public static void Log(string value, string tag = null)
        {
            // Only the case where both are null is skipped; a null value with a tag is still
            // written.
            if (value == null && tag == null)
                return;

            tag = tag ?? "Mir_3_Logs";

            try
            {
                // A failure to write the log is reported to Crashes and swallowed, so logging
                // never throws to the caller.
                logsFileService.WriteLogs(tag, value);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        #region Dialog Management
        public static void ShowRetryAlert(Action<bool> action, string tag = "")
        {
            // A non-empty tag is formatted into the API-specific message; an empty or null tag
            // selects the generic retry text.
            string message = !string.IsNullOrEmpty(tag) ? string.Format(Resources.Strings.retry_message_API_name, tag) : Resources.Strings.retry_message;
            ShowRetryAlert(Resources.Strings.retry_alert_title, message, Resources.Strings.cancel, Resources.Strings.retry_confirm, action);
        }

        public static void ShowRetryAlert(string title, string message, string buttonCancel, string buttonConfirm, Action<bool> action)
        {
            var confirmConfig = new ConfirmConfig
            {
                Message = message,
                OkText = buttonConfirm,
                CancelText = buttonCancel,
                Title = title,
                OnAction = action,
            };

            // The dialog calls the action with true when the confirm button is pressed and false
            // on cancel.
            userDialog.Confirm(confirmConfig);
        }
        #endregion
    }
}
