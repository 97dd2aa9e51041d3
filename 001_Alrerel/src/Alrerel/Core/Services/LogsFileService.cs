/*
 * Keeps an app log in a text file under local application data and sends it along with problem
 * reports. Log lines get a timestamp and are written to Console.Error, so they reach the file only
 * after SetOutErrorStream has pointed that stream at an appending, auto-flushing writer on the
 * same path. RetrieveLogs reads the file back, DeleteOldFile removes it, and ReportProblem sends
 * its text to App Center Crashes as an attachment.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Alrerel.Core.Interfaces;
using Alrerel.Models;
using System.Collections.Generic;
using Microsoft.AppCenter;

namespace Alrerel.Services
{
    public class LogsFileService : ILogsFileService
    {
        static readonly object writeLock = new object();
        /// <summary>
        /// Path read by RetrieveLogs, opened for appending by SetOutErrorStream and deleted by
        /// default in DeleteOldFile.
        /// </summary>
        readonly string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mir_Log.txt");

        public string RetrieveLogs()
        {
            try
            {
                if (this.IsFileExists(fileName))
                {
                    return File.ReadAllText(fileName);
                }
                else
                {
                    return "Logs are not created.";
                }
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; other failures, such as
                // UnauthorizedAccessException, propagate to the caller.
                Crashes.TrackError(ex);
                return "Something went wrong, no logs found";
            }
        }

        public void WriteLogs(string tag, string message)
        {
            var logToWrite = PrepareMessage(tag, message);
            WriteLogsToFile(logToWrite);
        }

        void WriteLogsToFile(String logToWrite)
        {
            try
            {
                // Goes to whatever Console.Error currently is; the extra empty line leaves a blank
                // line between entries in the file.
                Console.Error.WriteLine(logToWrite);
                Console.Error.WriteLine();
            }
            catch (IOException ex)
            {
                Console.Error.WriteLine(":::::::Exception in Logging:::::" + ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        bool IsFileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        string PrepareMessage(string tag, string message)
        {
            // Invariant culture keeps the stamp layout fixed on every device; with tag "Sync" and
            // message "done" the result is the bracketed millisecond timestamp followed by " ::
            // Sync : done".
            string dt = DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff]", CultureInfo.InvariantCulture);
            return dt + " ::  " + tag + " : " + message;
        }

        public void DeleteOldFile(string fileNametoDelete = "")
        {
            // An empty argument falls back to the log file itself, so a bare call clears the app
            // log.
            fileNametoDelete = fileNametoDelete.HasValue() ? fileNametoDelete : fileName;
            if (this.IsFileExists(fileNametoDelete))
            {
                File.Delete(fileNametoDelete);
            }             
        }

        public void SetOutErrorStream()
        {
            try
            {
                // The previous error writer is closed before it is replaced, which on a repeat
                // call releases the earlier handle on this same file; the new writer appends, so
                // existing log text is kept.
                Console.Error?.Close();

                Console.SetError(new StreamWriter(fileName, true) { AutoFlush = true });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void ReportProblem(Profile profile, string logcatLogs, bool isPushEnabled)
        {
            var exceptionLogs = RetrieveLogs();
            // Log file text and the logcat text passed in are merged into one text attachment
            // named after the log file.
            var attachments = new Microsoft.AppCenter.Crashes.ErrorAttachmentLog[]
            {
                Microsoft.AppCenter.Crashes.ErrorAttachmentLog.AttachmentWithText(exceptionLogs + " " + Environment.NewLine + " LogCat: " + logcatLogs,
                                                                                  "Mir_Log.txt")
            };
            // The profile's full name becomes the App Center user id and part of the error
            // message; environment, organization and push state go in as properties.
            AppCenter.SetUserId(profile.FullName);
            Crashes.TrackError(new Exception(profile.FullName + " Rported a Problem"),
                        new Dictionary<string, string> {
                            {"Environment", profile.Environment},
                            {"Organization", profile.Organization},
                            {"IsPushEnabled", isPushEnabled.ToString()},
                        }, attachments);
        }
    }
}
