// Alrerel back-end stand-in: the incident service (lookouts with photos, emergency numbers, SOS) under /{env}/incident.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static Alrerel.Server.AlrerelServer;

namespace Alrerel.Server
{
    /// <summary>
    /// Handles lookouts, their photos, emergency numbers and SOS alerts, all held in memory on
    /// Store and Env. Creating a lookout needs a title and lookout coordinates, and both addresses
    /// are resolved to the nearest known place. Only the sender can upload photos to a lookout
    /// afterwards. Each photo is stored under the lookout id plus part of a random token and is
    /// served by the open routes. When the upload carries no useful content type, Sniff guesses one
    /// from the first bytes. getMyLookouts lists only the caller's lookouts, newest first, 100 per
    /// page unless MaximumNumber is set.
    /// </summary>
    public static class IncidentEndpoints
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api, Store store, Env env)
        {
            // Photos are shown by image views, which send no token.
            open.MapGet("/api/lookouts/photos/{photo}", (string photo) => PhotoResult(store, photo));
            open.MapGet("/api/lookouts/photos/{photo}/thumbnail", (string photo) => PhotoResult(store, photo));

            var l = api.MapGroup("/api/lookouts");
            l.MapPost("", (HttpContext http, LookoutRequest body) =>
            {
                var me = Me(http);
                if (string.IsNullOrWhiteSpace(body?.Title))
                {
                    return Results.Json(new { succeeded = false, result = (object)null, error = "A lookout needs a title." });
                }
                if (body.LookoutAddress?.Latitude == null || body.LookoutAddress.Longitude == null)
                {
                    return Results.Json(new { succeeded = false, result = (object)null, error = "A lookout needs a place." });
                }
                var lookout = new Lookout
                {
                    Id = store.NewId("l"),
                    SenderId = me.Id,
                    Title = body.Title.Trim(),
                    Details = body.Details,
                    LookoutAddressDetail = body.LookoutAddressDetail,
                    LookoutAddress = Address(store, body.LookoutAddress),
                    SenderAddress = Address(store, body.SenderAddress),
                    CreatedTime = DateTime.UtcNow
                };
                env.Lookouts.Add(lookout);
                store.Log(env, "lookout", me, $"{lookout.Id} {lookout.Title} ({body.NumberOfPhotos} photos to come)");
                return Results.Json(new { succeeded = true, result = Out(lookout), error = (string)null });
            });
            l.MapPost("/photos/{id}", async (HttpContext http, string id) =>
            {
                var me = Me(http);
                var lookout = env.Lookouts.FirstOrDefault(x => x.Id == id && x.SenderId == me.Id);
                if (lookout == null)
                {
                    return Fail(404, "Lookout not found.");
                }
                if (!http.Request.HasFormContentType)
                {
                    return Fail(400, "Send the photos as multipart form data.");
                }
                var form = await http.Request.ReadFormAsync();
                var added = new List<string>();
                foreach (var file in form.Files.Where(f => f.Length > 0))
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    var photoId = $"{lookout.Id}-{Store.NewToken().Substring(0, 12)}";
                    store.Photos[photoId] = new Photo(lookout.Id, string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream" ? Sniff(ms.ToArray()) : file.ContentType, ms.ToArray());
                    lookout.Photos.Add(photoId);
                    added.Add(photoId);
                }
                if (added.Count == 0)
                {
                    return Fail(400, "No photo in the upload.");
                }
                store.Log(env, "photo", me, $"{lookout.Id} +{added.Count}");
                return Results.Json(new { succeeded = true, result = added, error = (string)null });
            });
            l.MapPost("/getMyLookouts", (HttpContext http, LookoutQuery q) =>
            {
                var me = Me(http);
                if (q?.SenderId != null && q.SenderId != me.Id)
                {
                    return Fail(403, "You can only list your own lookouts.");
                }
                var mine = env.Lookouts.Where(x => x.SenderId == me.Id).OrderByDescending(x => x.CreatedTime).ToList();
                // Offset is the FILETIME of the last lookout the app holds: the next page starts after it.
                var page = mine.Where(x => !(q?.Offset > 0) || x.CreatedTime.ToFileTimeUtc() < q.Offset).Take(q?.MaximumNumber is > 0 ? q.MaximumNumber.Value : 100).ToList();
                var result = new { offset = page.Count == 0 ? mine.Count : mine.IndexOf(page[0]), totalResults = mine.Count, items = page.Select(Out).ToList() };
                return Results.Json(new { succeeded = true, result, error = (string)null });
            });
            l.MapGet("/{id}", (HttpContext http, string id) =>
            {
                var lookout = env.Lookouts.FirstOrDefault(x => x.Id == id && x.SenderId == Me(http).Id);
                return Results.Json(lookout == null
                    ? new { succeeded = false, result = (object)null, error = "Lookout not found." }
                    : new { succeeded = true, result = Out(lookout), error = (string)null });
            });

            var s = api.MapGroup("/api/sos");
            s.MapGet("/emergencyNumbers/version", () => new { succeeded = true, result = store.EmergencyVersion, error = (string)null });
            s.MapGet("/emergencyNumbers", () => new { succeeded = true, result = store.EmergencyNumbers.Select(e => new { name = e.Name, code = e.Code, number = e.Number, displayName = e.Name }).ToList(), error = (string)null });
            s.MapGet("/emergencyNumber", () => new { succeeded = true, result = env.CommandCenter, error = (string)null });
            s.MapPost("", (HttpContext http, Coordinates body) =>
            {
                var me = Me(http);
                var near = body?.Latitude != null && body.Longitude != null ? store.Nearest(body.Latitude.Value, body.Longitude.Value) : null;
                env.SosAlerts.Add(new SosAlert(me.Id, body?.Latitude, body?.Longitude, near?.Formatted, DateTime.UtcNow));
                store.Log(env, "sos", me, $"{body?.Latitude},{body?.Longitude} {near?.Formatted}");
                return Results.Json(new { });
            });
        }

        private static PlaceDetails Address(Store store, Coordinates c)
        {
            return c?.Latitude == null || c.Longitude == null ? null : store.Nearest(c.Latitude.Value, c.Longitude.Value)?.ToPlaceDetails(c.Latitude, c.Longitude);
        }

        private static object Out(Lookout x) => new
        {
            id = x.Id,
            title = x.Title,
            details = x.Details,
            lookoutAddressDetail = x.LookoutAddressDetail,
            lookoutAddress = x.LookoutAddress,
            senderAddress = x.SenderAddress,
            photos = x.Photos.ToList(),
            thumbnailPhotos = new List<string>(),
            createdTime = x.CreatedTime
        };

        // The thumbnail is the photo itself: no image library is at hand to scale it.
        private static IResult PhotoResult(Store store, string photo) =>
            store.Photos.TryGetValue(photo, out var p) ? Results.Bytes(p.Bytes, p.ContentType) : Fail(404, "Photo not found.");

        private static string Sniff(byte[] b) =>
            b.Length > 3 && b[0] == 0x89 && b[1] == 0x50 ? "image/png" : b.Length > 2 && b[0] == 0x47 && b[1] == 0x49 ? "image/gif" : "image/jpeg";
    }

    public record Coordinates(double? Latitude, double? Longitude);

    public class LookoutRequest
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public string LookoutAddressDetail { get; set; }
        public Coordinates LookoutAddress { get; set; }
        public Coordinates SenderAddress { get; set; }
        public int NumberOfPhotos { get; set; }
    }

    public record LookoutQuery(string SenderId, long? Offset, int? MaximumNumber);
}
