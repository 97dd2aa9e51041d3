/*
 * StartUpload runs the upload on a pool thread and keeps its task in LastUpload, which callers can
 * await. Errors never leave that task but go to the tracker. The request is built in order: text
 * fields from the parameters, then a file part for each existing file, then the headers. It is
 * sent through one HttpClient shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Droid.Services
{
    // Uploads media in the background: one multipart request per upload, a "file" part per item plus the parameters as fields.
    public class SyncManager : ISyncManager
    {
        /// <summary>
        /// Shared by every upload so that connections are reused; the five-minute timeout covers
        /// each whole request, including the file bytes.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        private readonly ITracker _tracker;

        public SyncManager(ITracker tracker)
        {
            _tracker = tracker;
        }

        /// <summary>
        /// Starts as completed, so awaiting it before any upload returns at once.
        /// </summary>
        public Task LastUpload { get; private set; } = Task.CompletedTask;

        public void StartUpload(string url, List<SyncMediaItem> items, Dictionary<string, string> headers, Dictionary<string, object> parameters)
        {
            // Replaces the previous task without waiting for it: two uploads can run at once, and
            // only the newer one is kept here.
            LastUpload = Task.Run(() => UploadAsync(url, items, headers, parameters));
        }

        private async Task UploadAsync(string url, List<SyncMediaItem> items, Dictionary<string, string> headers, Dictionary<string, object> parameters)
        {
            try
            {
                using (var content = new MultipartFormDataContent())
                using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content })
                {
                    foreach (var parameter in parameters ?? new Dictionary<string, object>())
                        content.Add(new StringContent(Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture) ?? ""), parameter.Key);
                    // Items whose file is gone are skipped silently. A null list throws here and
                    // is tracked as a failed upload.
                    foreach (var item in items.Where(i => File.Exists(i.Path)))
                    {
                        // Each file is read whole into memory before sending.
                        var file = new ByteArrayContent(File.ReadAllBytes(item.Path));
                        file.Headers.ContentType = new MediaTypeHeaderValue(ContentType(item.Path));
                        content.Add(file, "file", Path.GetFileName(item.Path));
                    }
                    foreach (var header in headers ?? new Dictionary<string, string>())
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    using (var response = await _client.SendAsync(request).ConfigureAwait(false))
                    {
                        // Tracked before the status check, so failed statuses are recorded too.
                        // Files counts all items, including the skipped ones.
                        _tracker.TrackEvent("Upload finished", new Dictionary<string, string>
                        {
                            { "Url", url }, { "Files", items.Count.ToString() }, { "Status", ((int)response.StatusCode).ToString() }
                        });
                        // A status outside 2xx throws here and is tracked a second time, as a
                        // failure.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
            catch (Exception ex)
            {
                _tracker.TrackException(ex, "Upload failed: " + url);
            }
        }

        private static string ContentType(string path)
        {
            // Matched by extension, ignoring case: photo.JPG gives image/jpeg, and an unknown or
            // missing extension gives application/octet-stream.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".wav":
                    return "audio/wav";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
