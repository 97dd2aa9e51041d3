// Alrerel back-end stand-in: the inbox (received notifications and answers), notification templates, sending and reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static Alrerel.Server.AlrerelServer;

namespace Alrerel.Server
{
    /// <summary>
    /// Serves the inbox, notification templates, initiation and reports, each limited to the
    /// caller's organisation. Inbox entries are matched on me.PersonId. Opening rich details marks
    /// the entry read and marks the chosen option on a deep copy, so the stored options stay
    /// unchanged. An answer is refused once NotificationLogic.Closed holds, and
    /// NotificationLogic.Answer checks it. Templates from a request are deep-cloned and normalized
    /// before they are validated, saved or sent. Initiator with initiate false also lets editors
    /// through, while Editor needs CanEdit. Initials and Color build an avatar from the initiator's
    /// name.
    /// </summary>
    public static class NotificationEndpoints
    {
        public static void Map(RouteGroupBuilder api, Store store, Env env)
        {
            var n = api.MapGroup("/api/notifications");

            // Received notifications.
            n.MapGet("/all", (HttpContext http) => Inbox(env, Me(http), false));
            n.MapGet("/unread", (HttpContext http) => Inbox(env, Me(http), true));
            n.MapGet("/richdetails/{id}/{pushToken}", (HttpContext http, string id, string pushToken) =>
            {
                var me = Me(http);
                var org = env.OrgOf(me);
                var e = org.Inbox.FirstOrDefault(x => x.Id == id && x.RecipientId == me.PersonId);
                if (e == null)
                {
                    return Fail(404, "Notification not found.");
                }
                e.Read = true;
                var options = (JsonArray)e.Options.DeepClone();
                foreach (var option in options.Where(o => e.Response != null && o.Int("index") == e.Response).OfType<JsonObject>())
                {
                    option["selected"] = true;
                    option["respondedOn"] = e.RespondedOn;
                }
                return Results.Json(new
                {
                    id = e.Id,
                    recipientId = e.RecipientId,
                    title = e.Title,
                    message = e.Message,
                    initiator = e.Initiator,
                    initiatorInitials = Initials(e.Initiator),
                    initiatorColor = Color(e.Initiator),
                    sentOn = e.SentOn,
                    responded = e.Response != null,
                    closed = NotificationLogic.Closed(org, e),
                    context = new { firstName = me.FirstName, lastName = me.FullName?.Split(' ').Last(), position = me.Position, organization = me.Organization, apiKey = (string)null, locale = me.Locale, urlEndpoint = (string)null },
                    options,
                    responses = new Dictionary<string, object>()
                });
            });
            n.MapPut("/response", (HttpContext http, ResponseBody body) =>
            {
                var me = Me(http);
                var org = env.OrgOf(me);
                var e = org.Inbox.FirstOrDefault(x => x.Id == body.NotificationId);
                if (e == null)
                {
                    return Fail(404, "Notification not found.");
                }
                if (e.RecipientId != me.PersonId || (body.RecipientId != null && body.RecipientId != me.PersonId))
                {
                    return Fail(403, "This notification was sent to someone else.");
                }
                if (NotificationLogic.Closed(org, e))
                {
                    store.Log(env, "response-refused", me, e.Id);
                    return Results.Json(new { success = false });
                }
                var error = NotificationLogic.Answer(e, body.Response, body.ChosenResponses, DateTime.UtcNow);
                if (error != null)
                {
                    return Fail(400, error);
                }
                e.Lat = body.Lat;
                e.Lng = body.Lng;
                e.DeviceAddress = body.DeviceAddress;
                store.Log(env, "response", me, $"{e.Id}: {e.ResponseText.Replace("\n", " / ")}");
                return Results.Json(new { success = true });
            });

            // Templates (X-INITIATOR calls).
            n.MapGet("/search", (HttpContext http, string query, int? start, int? max) => Initiator(Me(http), false, me =>
            {
                var found = env.OrgOf(me).Templates.Where(t => Matches(t.Str("title"), query)).OrderBy(t => t.Str("title"), StringComparer.OrdinalIgnoreCase);
                return Results.Json(Paged(found.Select(t => new { id = t.Str("id"), title = t.Str("title") }), start, max));
            }));
            n.MapGet("/details/{id}", (HttpContext http, string id) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var t = org.Template(id);
                return t == null ? Fail(404, "Notification not found.") : Results.Json(NotificationLogic.Out(t, org, me));
            }));
            n.MapGet("/defaultnotification", (HttpContext http) => Editor(Me(http), me =>
            {
                var org = env.OrgOf(me);
                var t = new JsonObject { ["id"] = null, ["title"] = "", ["description"] = "" };
                NotificationLogic.Normalize(t, org);
                t.Put("graph", new JsonObject { ["root"] = new JsonObject { ["verbiage"] = new JsonArray(new JsonObject { ["locale"] = me.Locale, ["target"] = 0, ["text"] = "" }), ["options"] = new JsonArray(), ["type"] = 0, ["freeformType"] = 0 } });
                var result = NotificationLogic.Out(t, org, me);
                result.Put("division", Json.ToNode(org.Tree(d => org.MayUse(me, d))));
                return Results.Json(result);
            }));
            n.MapPost("/details", (HttpContext http, JsonObject body) => Editor(Me(http), me => Save(store, env, me, body, true)));
            n.MapPut("/details", (HttpContext http, JsonObject body) => Editor(Me(http), me => Save(store, env, me, body, false)));
            n.MapGet("/initiationdetails/{id}", (HttpContext http, string id) => Initiator(Me(http), true, me =>
            {
                var org = env.OrgOf(me);
                var t = org.Template(id);
                return t == null ? Fail(404, "Notification not found.") : Results.Json(NotificationLogic.InitiationDetails(t, org, me));
            }));
            n.MapPost("/onestepinitiationdetails", (HttpContext http, JsonObject body) => Initiator(Me(http), true, me =>
            {
                var org = env.OrgOf(me);
                var t = (JsonObject)body.DeepClone();
                NotificationLogic.Normalize(t, org);
                return Results.Json(NotificationLogic.InitiationDetails(t, org, me));
            }));
            n.MapGet("/search/additionalrecipient/{id}", (HttpContext http, string id, string searchText, int? searchByTextId) => Initiator(Me(http), true, me =>
            {
                var org = env.OrgOf(me);
                var t = org.Template(id);
                if (t == null)
                {
                    return Fail(404, "Notification not found.");
                }
                var found = searchByTextId == 2
                    ? org.Expand(org.Groups.Where(g => Matches(g.Name, searchText)).Select(g => g.Id))
                    : org.People.Where(p => Matches(p.Name, searchText)).Select(p => p.Id).ToList();
                var ph = t.Items("placeHolders").FirstOrDefault(p => p.Int("type", NotificationLogic.PlaceHolderTypes) == NotificationLogic.Recipients);
                var holder = new JsonObject
                {
                    ["name"] = ph?.Str("name") ?? "Additional recipients",
                    ["type"] = NotificationLogic.Recipients,
                    ["optional"] = true,
                    ["options"] = new JsonArray(),
                    ["additionalRecipients"] = new JsonArray(found.Select(p => (JsonNode)NotificationLogic.Recipient(p, org.Person(p).Name, 1)).ToArray())
                };
                return Results.Json(new { id = t.Str("id"), title = t.Str("title"), placeHolders = new[] { holder }, sendType = 0 });
            }));
            n.MapPost("/initiate", (HttpContext http, InitiationBody body) => Initiator(Me(http), true, me =>
            {
                var org = env.OrgOf(me);
                var t = body.Notification;
                if (t != null)
                {
                    t = (JsonObject)t.DeepClone();
                    NotificationLogic.Normalize(t, org);
                }
                t ??= org.Template(body.NotificationId);
                if (t == null)
                {
                    return Results.Json(new { succeeded = false, result = (string)null, error = "Notification not found." });
                }
                if (!org.MayUse(me, t.P("division")?.Str("id")))
                {
                    return Results.Json(new { succeeded = false, result = (string)null, error = "You may not send notifications of this division." });
                }
                var values = (body.PlaceHolderValues ?? new List<NameValue>()).Where(v => v.Name != null).GroupBy(v => v.Name).ToDictionary(g => g.Key, g => g.Last().Value);
                var report = NotificationLogic.Initiate(store, org, me, t, values, body.AdditionalRecipients, body.SendToMe, DateTime.UtcNow, out var error);
                if (report == null)
                {
                    return Results.Json(new { succeeded = false, result = (string)null, error });
                }
                store.Log(env, "initiate", me, $"{report.Id} {report.Title}");
                return Results.Json(new { succeeded = true, result = report.Id, error = (string)null });
            }));
            n.MapGet("/terminate/{id}", (HttpContext http, string id) => Initiator(Me(http), true, me =>
            {
                var org = env.OrgOf(me);
                var report = org.Reports.FirstOrDefault(r => r.Id == id);
                if (report == null || report.CompletedOn != null)
                {
                    return Results.Json(new { succeeded = false, error = report == null ? "Report not found." : "The notification is already closed." });
                }
                NotificationLogic.Terminate(org, report, DateTime.UtcNow);
                store.Log(env, "terminate", me, id);
                return Results.Json(new { succeeded = true, error = (string)null });
            }));

            // Reports.
            api.MapGet("/api/reports/search", (HttpContext http, string query, int? start, int? max) => Initiator(Me(http), false, me =>
            {
                var found = env.OrgOf(me).Reports.Where(r => r.ParentId == null && Matches(r.Title, query)).OrderByDescending(r => r.SentOn);
                return Results.Json(Paged(found.Select(NotificationLogic.Lite), start, max));
            }));
            api.MapGet("/api/reports/details/{id}", (HttpContext http, string id) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var r = org.Reports.FirstOrDefault(x => x.Id == id && x.Children.Count == 0);
                return r == null ? Fail(404, "Report not found.") : Results.Json(NotificationLogic.ReportOut(env, org, r, me));
            }));
            api.MapGet("/api/reports/group/details/{id}", (HttpContext http, string id) => Initiator(Me(http), false, me =>
            {
                var org = env.OrgOf(me);
                var r = org.Reports.FirstOrDefault(x => x.Id == id && x.Children.Count > 0);
                return r == null ? Fail(404, "Group report not found.") : Results.Json(NotificationLogic.GroupReportOut(org, r));
            }));
        }

        // Runs an initiator call when the user may send (initiate) or at least send or edit notifications.
        public static IResult Initiator(Account me, bool initiate, Func<Account, IResult> call)
        {
            if (initiate ? !me.CanInitiate : !me.CanInitiate && !me.CanEdit)
            {
                return Fail(403, initiate ? "Your account may not send notifications." : "Your account may not send or edit notifications.");
            }
            return call(me);
        }

        public static IResult Editor(Account me, Func<Account, IResult> call) =>
            me.CanEdit ? call(me) : Fail(403, "Your account may not create or edit notifications.");

        public static bool Matches(string text, string query) =>
            string.IsNullOrWhiteSpace(query) || (text ?? "").Contains(query.Trim(), StringComparison.OrdinalIgnoreCase);

        private static object Inbox(Env env, Account me, bool unread)
        {
            var org = env.OrgOf(me);
            var today = DateTime.UtcNow.Date;
            return org.Inbox.Where(e => e.RecipientId == me.PersonId && (!unread || !e.Read)).OrderByDescending(e => e.SentOn).Select(e => new
            {
                id = e.Id,
                recipientId = e.RecipientId,
                title = e.Title,
                initiator = e.Initiator,
                initiatorInitials = Initials(e.Initiator),
                initiatorColor = Color(e.Initiator),
                grouping = e.SentOn.Date == today ? "Today" : e.SentOn.Date == today.AddDays(-1) ? "Yesterday" : "Earlier",
                sentOn = e.SentOn,
                responded = e.Response != null,
                respondedText = e.ResponseText ?? (NotificationLogic.Closed(org, e) ? "Closed" : null)
            }).ToList();
        }

        private static IResult Save(Store store, Env env, Account me, JsonObject body, bool create)
        {
            var org = env.OrgOf(me);
            var t = (JsonObject)body.DeepClone();
            NotificationLogic.Normalize(t, org);
            var existing = create ? null : org.Template(t.Str("id"));
            var error = !create && existing == null ? "Notification not found." : NotificationLogic.Validate(t, org, me);
            if (error == null && existing != null && !org.MayUse(me, existing.P("division")?.Str("id")))
            {
                error = "You may not edit notifications in this division.";
            }
            if (error != null)
            {
                return Results.Json(new { succeeded = false, result = (object)null, error });
            }
            if (create)
            {
                t.Put("id", store.NewId("t"));
                org.Templates.Add(t);
            }
            else
            {
                org.Templates[org.Templates.IndexOf(existing)] = t;
            }
            store.Log(env, create ? "template-created" : "template-updated", me, $"{t.Str("id")} {t.Str("title")}");
            return Results.Json(new { succeeded = true, result = NotificationLogic.Out(t, org, me), error = (string)null });
        }

        private static string Initials(string name) =>
            string.Concat((name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));

        private static string Color(string name)
        {
            var colors = new[] { "#1E88E5", "#43A047", "#E53935", "#8E24AA", "#FB8C00", "#00897B" };
            return colors[(name ?? "").Sum(c => c) % colors.Length];
        }
    }

    public class ResponseBody
    {
        public string NotificationId { get; set; }
        public string RecipientId { get; set; }
        public string DeviceAddress { get; set; }
        public int? Response { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public List<ChosenResponse> ChosenResponses { get; set; }
    }

    public class InitiationBody
    {
        public string NotificationId { get; set; }
        public JsonObject Notification { get; set; }
        public bool SendToMe { get; set; }
        public List<NameValue> PlaceHolderValues { get; set; }
        public List<string> AdditionalRecipients { get; set; }
    }

    public record NameValue(string Name, string Value);
}
