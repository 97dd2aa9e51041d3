/*
 * Starts a background upload of media items with headers and parameters.
 */
using System.Collections.Generic;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface ISyncManager
    {
        void StartUpload(string url, List<SyncMediaItem> items, Dictionary<string, string> headers, Dictionary<string, object> parameters);
    }
}
