// Alrerel back-end stand-in: recipients (individuals and groups), the division tree and voice files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using static Alrerel.Server.AlrerelServer;
using static Alrerel.Server.NotificationEndpoints;

namespace Alrerel.Server
{
    /// <summary>
    /// Maps recipient search, group members, the division tree and voice files, each limited to the
    /// caller's organisation through env.OrgOf. Most handlers pass through Initiator or Editor from
    /// NotificationEndpoints, which check rights before the handler runs. Search merges people
    /// (type 1) and groups (type 2) into recipient objects sorted by name and then by id. Paged
    /// then applies start and max. A voice upload is read from a multipart form and un-gzipped when
    /// it starts with the gzip magic bytes. It is refused unless the size in the archive's trailer
    /// matches, and is then kept in memory on the organisation.
    /// </summary>
    public static class DirectoryEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store store, Env env)
        {
            var r = api.MapGroup("/api/recipients");
            r.MapGet("/search", (HttpContext http, string query, int? start, int? max) => Initiator(Me(http), false, me => Results.Json(Paged(Search(env.OrgOf(me), query, true, true), start, max))));
            r.MapGet("/search/individuals", (HttpContext http, string query, int? start, int? max) => Initiator(Me(http), false, me => Results.Json(Paged(Search(env.OrgOf(me), query, true, false), start, max))));
            r.MapGet("/search/groups", (HttpContext http, string query, int? start, int? max) => Initiator(Me(http), false, me => Results.Json(Paged(Search(env.OrgOf(me), query, false, true), start, max))));
            // AdditionalRecipientSearchModel has no fields in the app: the names read here are a guess.
            r.MapPost("/search/additionalRecipients", (HttpContext http, JsonObject body) => Initiator(Me(http), false, me =>
            {
                var text = body?.Str("searchText") ?? body?.Str("query");
                var found = body?.Int("searchByTextId") == 2 ? Search(env.OrgOf(me), text, false, true) : Search(env.OrgOf(me), text, true, false);
                return Results.Json(Paged(found, body?.Int("start") ?? body?.Int("offset"), body?.Int("max") ?? body?.Int("maximum")));
            }));
            r.MapPost("/details", (HttpContext http, JsonObject body) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var person = org.Person(body?.Str("id"));
                if (person != null)
                {
                    return Results.Json(new { employeeId = person.EmployeeId, userName = person.UserName, division = org.FindDivision(person.Division)?.Description });
                }
                return org.Group(body?.Str("id")) != null
                    ? Results.Json(new { employeeId = (string)null, userName = (string)null, division = (string)null })
                    : Fail(404, "Recipient not found.");
            }));
            r.MapPost("/groupmembers", (HttpContext http, JsonObject body) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var group = org.Group(body?.Str("id")) ?? org.Groups.FirstOrDefault(g => string.Equals(g.Name, body?.Str("name"), StringComparison.OrdinalIgnoreCase));
                return group == null ? Fail(404, "Group not found.") : Results.Json(Members(org, group));
            }));
            r.MapPost("/groupmembersV2", (HttpContext http, [FromBody] string name) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var group = org.Groups.FirstOrDefault(g => string.Equals(g.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
                return Results.Json(group == null ? new List<JsonObject>() : Members(org, group));
            }));

            var d = api.MapGroup("/api/lookup/division");
            d.MapGet("", (HttpContext http) => Initiator(Me(http), false, me => Results.Json(env.OrgOf(me).Tree(_ => true))));
            d.MapGet("/available/createNotification", (HttpContext http) => Editor(Me(http), me => Results.Json(env.OrgOf(me).Tree(id => env.OrgOf(me).MayUse(me, id)))));
            d.MapGet("/available/editNotification", (HttpContext http) => Editor(Me(http), me => Results.Json(env.OrgOf(me).Tree(id => env.OrgOf(me).MayUse(me, id)))));

            var v = api.MapGroup("/api/voice");
            v.MapPost("/stream", async (HttpContext http) =>
            {
                var me = Me(http);
                if (!me.CanEdit)
                {
                    return Fail(403, "Your account may not create or edit notifications.");
                }
                if (!http.Request.HasFormContentType)
                {
                    return Fail(400, "Send the recording as multipart form data.");
                }
                var form = await http.Request.ReadFormAsync();
                var file = form.Files["file"] ?? form.Files.FirstOrDefault();
                if (file == null || file.Length == 0)
                {
                    return Fail(400, "The recording is missing.");
                }
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                var audio = Gunzip(ms.ToArray());
                if (audio == null)
                {
                    return Fail(400, "The recording is not a complete gzip archive.");
                }
                var q = http.Request.Query;
                var type = q["FileType"].ToString();
                var voice = new VoiceFile
                {
                    Id = store.NewNumber(),
                    FileName = q["FileName"].ToString(),
                    Locale = q["Locale"].ToString(),
                    Title = q["Title"].ToString(),
                    Type = type == "RESPONSE_OPTION" || type == "1" ? 1 : 0,
                    Audio = audio
                };
                if (string.IsNullOrWhiteSpace(voice.Title))
                {
                    voice.Title = string.IsNullOrWhiteSpace(voice.FileName) ? $"Recording {voice.Id}" : voice.FileName;
                }
                env.OrgOf(me).VoiceFiles.Add(voice);
                store.Log(env, "voice", me, $"{voice.Id} {voice.Title} {voice.Audio.Length} bytes");
                return Results.Json(VoiceOut(voice));
            });
            v.MapGet("/{id:int}", (HttpContext http, int id) => Initiator(Me(http), false, me =>
            {
                var voice = env.OrgOf(me).VoiceFiles.FirstOrDefault(x => x.Id == id);
                return voice == null ? Fail(404, "Voice file not found.") : Results.Json(VoiceOut(voice));
            }));
            v.MapGet("/stream/{id:int}", (HttpContext http, int id) => Initiator(Me(http), false, me =>
            {
                var voice = env.OrgOf(me).VoiceFiles.FirstOrDefault(x => x.Id == id);
                return voice == null ? Fail(404, "Voice file not found.") : Results.Json(new { audio = Convert.ToBase64String(voice.Audio) });
            }));
        }

        private static IEnumerable<JsonObject> Search(Org org, string query, bool people, bool groups)
        {
            var found = new List<JsonObject>();
            if (people)
            {
                found.AddRange(org.People.Where(p => Matches(p.Name, query)).Select(p => NotificationLogic.Recipient(p.Id, p.Name, 1)));
            }
            if (groups)
            {
                found.AddRange(org.Groups.Where(g => Matches(g.Name, query)).Select(g => NotificationLogic.Recipient(g.Id, g.Name, 2)));
            }
            return found.OrderBy(x => x.Str("name"), StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Str("id"), StringComparer.Ordinal);
        }

        private static List<JsonObject> Members(Org org, Group group) =>
            group.Members.Select(org.Person).Where(p => p != null).Select(p => NotificationLogic.Recipient(p.Id, p.Name, 1)).ToList();

        private static object VoiceOut(VoiceFile v) => new { voiceFileId = v.Id, title = v.Title, locale = v.Locale, type = v.Type };

        // The app gzips its recordings; anything else is kept as it came. An archive cut short (no trailer giving its
        // length) is null.
        private static byte[] Gunzip(byte[] data)
        {
            if (data.Length < 2 || data[0] != 0x1f || data[1] != 0x8b)
            {
                return data;
            }
            using var gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress);
            using var ms = new MemoryStream();
            gz.CopyTo(ms);
            return BitConverter.ToUInt32(data, data.Length - 4) == (uint)ms.Length ? ms.ToArray() : null;
        }
    }
}
