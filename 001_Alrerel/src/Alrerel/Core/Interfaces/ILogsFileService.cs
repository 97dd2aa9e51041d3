/*
 * Reads, writes, rotates and reports the app's log output.
 */
using Alrerel.Models;

namespace Alrerel.Core.Interfaces
{
    public interface ILogsFileService
    {
        string RetrieveLogs();

        void WriteLogs(string tag, string message);

        void DeleteOldFile(string fileNametoDelete = "");

        void SetOutErrorStream();

        void ReportProblem(Profile profile, string logcatLogs, bool isPushEnabled);
    }
}
