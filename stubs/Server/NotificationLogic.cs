// Alrerel back-end stand-in: notification templates, sending (reports and inboxes), answers and report figures.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Alrerel.Server
{
    public static class NotificationLogic
    {
        // PlaceHolderType and the colours of the report chart, in the app's order.
        public static readonly string[] PlaceHolderTypes = { "TEXT", "LONG_TEXT", "OPTIONS", "CHECKBOX", "INSTRUCTIONS", "RECIPIENTS", "PHONE", "EMAIL", "TTS_VOICE" };
        public const int Recipients = 5;
        private static readonly string[] Palette = { "#2ECC71", "#E74C3C", "#3498DB", "#F39C12", "#9B59B6", "#1ABC9C", "#34495E" };

        // Fills what a stored template lacks with the organisation's defaults.
        public static void Normalize(JsonObject t, Org org)
        {
            var options = t.P("options") as JsonObject ?? new JsonObject();
            foreach (var (key, value) in new (string, int)[] { ("responseStrategy", 0), ("calloutWindow", 1), ("calloutTarget", 999999) })
            {
                if (options.P(key) == null)
                {
                    options[key] = value;
                }
            }
            t.Put("options", options);
            if (t.P("graph")?.P("root") == null)
            {
                t.Put("graph", new JsonObject { ["root"] = new JsonObject { ["verbiage"] = new JsonArray(), ["options"] = new JsonArray() } });
            }
            if (t.P("locales") is not JsonArray { Count: > 0 })
            {
                t.Put("locales", new JsonArray(org.Locales.Select(l => (JsonNode)l.DeepClone()).ToArray()));
            }
            if (t.P("devicePriorities") is not JsonArray { Count: > 0 })
            {
                t.Put("devicePriorities", new JsonArray(org.Devices.Select(d => (JsonNode)new JsonObject { ["key"] = d, ["mode"] = 0, ["priority"] = 0 }).ToArray()));
            }
            t.Put("recipients", new JsonArray(t.Items("recipients").Select(r => RecipientNode(org, r)).Where(r => r != null).ToArray()));
            foreach (var ph in t.Items("placeHolders").OfType<JsonObject>())
            {
                ph.Put("additionalRecipients", new JsonArray(ph.Items("additionalRecipients").Select(r => RecipientNode(org, r)).Where(r => r != null).ToArray()));
                ph.Put("options", new JsonArray(ph.Items("options").Select(o => o.DeepClone()).ToArray()));
            }
            if (t.P("placeHolders") == null)
            {
                t.Put("placeHolders", new JsonArray());
            }
            var division = org.FindDivision(t.P("division")?.Str("id") ?? t.Str("division"));
            t.Put("division", division == null ? null : Json.ToNode(new Division { Id = division.Id, Description = division.Description, Selectable = true, Selected = true }));
            foreach (var flag in new[] { "canView", "canEdit", "canInitiate", "success" })
            {
                t.Remove(flag);
            }
        }

        // A recipient given as an id or as a Recipient object, as the app reads it; null when unknown.
        public static JsonNode RecipientNode(Org org, JsonNode r)
        {
            var id = r is JsonValue v && v.TryGetValue(out string s) ? s : r.Str("id");
            var person = org.Person(id);
            var group = org.Group(id);
            return person != null ? Recipient(person.Id, person.Name, 1) : group != null ? Recipient(group.Id, group.Name, 2) : null;
        }

        public static JsonObject Recipient(string id, string name, int type) => new JsonObject { ["id"] = id, ["name"] = name, ["type"] = type, ["selected"] = false };

        public static string Validate(JsonObject t, Org org, Account me)
        {
            var title = t.Str("title")?.Trim() ?? "";
            if (title.Length < 3)
            {
                return "The title needs at least 3 characters.";
            }
            var options = t.P("options");
            if ((options?.Int("calloutWindow") ?? 1) <= 0 || (options?.Int("calloutTarget") ?? 1) <= 0)
            {
                return "The callout window and target must be greater than 0.";
            }
            var root = t.P("graph")?.P("root");
            var verbiage = root.Items("verbiage").ToList();
            if (verbiage.Count == 0 || verbiage.Any(v => (v.Str("text")?.Trim().Length ?? 0) < 3))
            {
                return "Each message needs at least 3 characters.";
            }
            foreach (var option in root.Items("options"))
            {
                if (!option.Items("verbiage").Any(v => !string.IsNullOrWhiteSpace(v.Str("text"))))
                {
                    return "Each response option needs a text.";
                }
                if (option.Int("type") == 2 && string.IsNullOrWhiteSpace(option.Str("callbridge")))
                {
                    return "A call bridge option needs a phone number.";
                }
            }
            var divisionId = t.P("division")?.Str("id");
            if (org.FindDivision(divisionId) == null)
            {
                return "Choose a division for the notification.";
            }
            if (!org.MayUse(me, divisionId))
            {
                return "You may not edit notifications in this division.";
            }
            return null;
        }

        // The template as the app reads it, with the rights of the signed-in user.
        public static JsonObject Out(JsonObject t, Org org, Account me)
        {
            var c = (JsonObject)t.DeepClone();
            var inDivision = org.MayUse(me, t.P("division")?.Str("id"));
            c.Put("canView", true);
            c.Put("canEdit", me.CanEdit && inDivision);
            c.Put("canInitiate", me.CanInitiate && inDivision);
            return c;
        }

        public static object InitiationDetails(JsonObject t, Org org, Account me)
        {
            var ids = t.Items("recipients").Select(r => r.Str("id")).ToList();
            var permissions = new List<string>();
            if (me.CanInitiate)
            {
                permissions.Add("INITIATE");
            }
            if (me.CanEdit)
            {
                permissions.Add("EDIT");
            }
            return new
            {
                permissions,
                id = t.Str("id"),
                title = t.Str("title"),
                description = t.Str("description"),
                recipientsToBeContacted = org.Expand(ids).Count,
                groupsToBeContacted = ids.Count(i => org.Group(i) != null),
                notification = Out(t, org, me),
                placeHolders = t.P("placeHolders")?.DeepClone() ?? new JsonArray(),
                sendType = 0,
                fromEdit = false
            };
        }

        public static string VerbiageText(JsonNode verbiage, string locale)
        {
            var all = (verbiage as JsonArray)?.Where(v => v != null).ToList() ?? new List<JsonNode>();
            var best = all.FirstOrDefault(v => v.Str("locale") == locale && (v.Int("target") ?? 0) == 0)
                ?? all.FirstOrDefault(v => v.Str("locale") == locale)
                ?? all.FirstOrDefault(v => (v.Int("target") ?? 0) == 0)
                ?? all.FirstOrDefault();
            return best?.Str("text") ?? "";
        }

        // The response options of a graph node in the shape the recipient's app reads (NotficationResponseOption).
        public static JsonArray RecipientOptions(JsonNode node, string locale, string historyId)
        {
            var result = new JsonArray();
            var options = node.Items("options").ToList();
            for (var i = 0; i < options.Count; i++)
            {
                var o = options[i];
                var id = $"{historyId}.{i + 1}";
                var followup = o.P("followupNode");
                result.Add(new JsonObject
                {
                    ["index"] = i + 1,
                    ["text"] = VerbiageText(o.P("verbiage"), locale),
                    ["optionType"] = o.Int("type") ?? 1,
                    ["data"] = o.Str("callbridge"),
                    ["optionHistoryId"] = id,
                    ["followup"] = followup == null ? null : Followup(followup, locale, id),
                    ["selected"] = false
                });
            }
            return result;
        }

        // A follow-up node: its options, or (when it has none) a free-form answer of its freeformType (0 text, 1 phone, 2 time).
        private static JsonObject Followup(JsonNode node, string locale, string id)
        {
            var options = RecipientOptions(node, locale, id);
            var next = node.P("freeformFollowupNode");
            return new JsonObject
            {
                ["text"] = VerbiageText(node.P("verbiage"), locale),
                ["options"] = options.Count > 0 ? options : null,
                ["freeForm"] = options.Count > 0 ? null : new JsonObject
                {
                    ["freeFormType"] = node.Int("freeformType") ?? 0,
                    ["optionHistoryId"] = id + ".f",
                    ["followup"] = next == null ? null : Followup(next, locale, id + ".f")
                }
            };
        }

        public static string Fill(string text, JsonNode template, IDictionary<string, string> values)
        {
            var filled = Regex.Replace(text ?? "", @"\{\{\s*([^{}]+?)\s*\}\}", m =>
            {
                var name = m.Groups[1].Value;
                var given = values.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                var ph = template.Items("placeHolders").FirstOrDefault(p => string.Equals(p.Str("name"), name, StringComparison.OrdinalIgnoreCase));
                return given ?? ph?.Str("defaultValue") ?? m.Value;
            });
            return Regex.Replace(filled, " {2,}", " ").Trim();
        }

        // Sends a template: a report with one entry per recipient and a received notification in each inbox.
        public static ReportRecord Initiate(Store store, Org org, Account by, JsonObject t, IDictionary<string, string> values, IEnumerable<string> extra, bool toMe, DateTime when, out string error)
        {
            error = null;
            foreach (var ph in t.Items("placeHolders"))
            {
                var type = ph.Int("type", PlaceHolderTypes) ?? 0;
                var name = ph.Str("name");
                var value = values.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
                if (type <= 2 && !ph.Bool("optional") && string.IsNullOrWhiteSpace(value))
                {
                    error = $"Please fill in \"{name}\".";
                    return null;
                }
            }
            var recipients = toMe ? new List<string> { by.PersonId } : org.Expand(t.Items("recipients").Select(r => r.Str("id")).Concat(extra ?? Enumerable.Empty<string>()));
            if (recipients.Count == 0)
            {
                error = "The notification has no recipients.";
                return null;
            }
            var root = t.P("graph")?.P("root");
            var report = new ReportRecord
            {
                Id = store.NewId("r"),
                Title = t.Str("title"),
                TemplateId = t.Str("id"),
                InitiatorId = by.Id,
                InitiatedBy = by.FullName,
                Division = t.P("division")?.Str("description"),
                Message = Fill(VerbiageText(root?.P("verbiage"), "en_US"), t, values),
                SentOn = when,
                SendToMe = toMe,
                OptionTexts = root.Items("options").Select(o => VerbiageText(o.P("verbiage"), "en_US")).ToList()
            };
            org.Reports.Add(report);
            foreach (var personId in recipients)
            {
                org.Inbox.Add(new InboxEntry
                {
                    Id = store.NewId("m"),
                    ReportId = report.Id,
                    RecipientId = personId,
                    Title = report.Title,
                    Message = report.Message,
                    Initiator = by.FullName,
                    SentOn = when,
                    Options = RecipientOptions(root, "en_US", report.Id)
                });
            }
            return report;
        }

        // Stores an answer: the chosen option (and the follow-up answers, walked through the option tree).
        public static string Answer(InboxEntry entry, int? response, IList<ChosenResponse> chosen, DateTime when)
        {
            var steps = chosen?.Count > 0 ? chosen : new List<ChosenResponse> { new ChosenResponse(response, null) };
            var texts = new List<string>();
            int? top = null;
            JsonNode followup = null;
            foreach (var step in steps)
            {
                if (step.Response != null)
                {
                    var list = followup == null ? entry.Options : followup.P("options") as JsonArray;
                    var option = list?.FirstOrDefault(o => o.Int("index") == step.Response);
                    if (option == null)
                    {
                        return "The response does not match the notification's options.";
                    }
                    top ??= step.Response;
                    texts.Add(option.Str("text"));
                    followup = option.P("followup");
                }
                else
                {
                    var freeForm = followup?.P("freeForm");
                    if (freeForm == null || top == null)
                    {
                        return "The response does not match the notification's follow-up questions.";
                    }
                    texts.Add(step.FreeForm ?? "");
                    followup = freeForm.P("followup");
                }
            }
            entry.Response = top;
            entry.Answers = steps.Select(s => s with { }).ToList();
            entry.ResponseText = string.Join("\n", texts);
            entry.RespondedOn = when;
            entry.Read = true;
            return null;
        }

        public static bool Closed(Org org, InboxEntry e) => org.Reports.FirstOrDefault(r => r.Id == e.ReportId)?.CompletedOn != null;

        public static void Terminate(Org org, ReportRecord report, DateTime when)
        {
            report.CompletedOn ??= when;
            foreach (var child in report.Children.Select(c => org.Reports.FirstOrDefault(r => r.Id == c)).Where(r => r != null))
            {
                child.CompletedOn ??= when;
            }
        }

        public static object Lite(ReportRecord r) => new { id = r.Id, title = r.Title, groupNotification = r.Children.Count > 0, sentOn = r.SentOn, completedOn = r.CompletedOn };

        public static object ReportOut(Env env, Org org, ReportRecord r, Account me)
        {
            var entries = org.Inbox.Where(e => e.ReportId == r.Id).ToList();
            var total = entries.Count;
            var contacted = entries.Count(e => e.Response != null || e.Read || env.AccountOf(e.RecipientId, org) != null);
            var responded = entries.Count(e => e.Response != null);
            var responses = r.OptionTexts.Select((text, i) =>
            {
                var who = entries.Where(e => e.Response == i + 1).ToList();
                return new
                {
                    id = (i + 1).ToString(),
                    text,
                    color = Palette[i % Palette.Length],
                    responseCount = who.Count,
                    responsePercentageText = total == 0 ? "0%" : $"{Math.Round(100.0 * who.Count / total)}%",
                    recipients = who.Select(e => Recipient(e.RecipientId, org.Person(e.RecipientId)?.Name, 1)).ToList()
                };
            }).ToList();
            return new
            {
                id = r.Id,
                title = r.Title,
                status = r.CompletedOn == null ? "Active" : "Completed",
                appendedMessage = r.Message,
                initiatedBy = r.InitiatedBy,
                canTerminate = r.CompletedOn == null && me.CanInitiate,
                sentOn = r.SentOn,
                completedOn = r.CompletedOn,
                totalRecipients = total,
                totalContacted = contacted,
                totalNotContacted = total - contacted,
                totalResponded = responded,
                totalNotResponded = total - responded,
                responses
            };
        }

        public static object GroupReportOut(Org org, ReportRecord r) => new
        {
            timeSent = r.SentOn,
            initiator = new { initiatorName = r.InitiatedBy },
            division = r.Division,
            notificationReports = r.Children.Select(c => org.Reports.First(x => x.Id == c))
                .Select(c => new { notificationReportUUID = c.Id, title = c.Title, timeClosedSpecified = c.CompletedOn != null }).ToList()
        };

        // Replays a notification of the seed through the same sending and answering as the API.
        public static void Replay(Store store, Env env, Org org, Sent sent)
        {
            var by = env.Accounts.First(a => a.Id == sent.By);
            var when = DateTime.UtcNow.AddMinutes(-sent.MinutesAgo);
            var reports = new List<ReportRecord>();
            foreach (var id in sent.Templates ?? new List<string> { sent.Template })
            {
                var report = Initiate(store, org, by, org.Template(id), sent.Values, null, false, when, out var error)
                    ?? throw new InvalidOperationException($"seed: {id}: {error}");
                reports.Add(report);
            }
            var main = reports[0];
            if (sent.Templates != null)
            {
                main = new ReportRecord { Id = store.NewId("r"), Title = sent.Title, InitiatorId = by.Id, InitiatedBy = by.FullName, Division = reports[0].Division, SentOn = when, Children = reports.Select(r => r.Id).ToList() };
                reports.ForEach(r => r.ParentId = main.Id);
                org.Reports.Add(main);
            }
            foreach (var (personId, steps) in sent.Answers)
            {
                var entry = org.Inbox.First(e => e.RecipientId == personId && reports.Any(r => r.Id == e.ReportId));
                var chosen = steps.Select(s => s.ValueKind == JsonValueKind.Number ? new ChosenResponse(s.GetInt32(), null) : new ChosenResponse(null, s.GetString())).ToList();
                var error = Answer(entry, null, chosen, when.AddMinutes(Math.Min(5, sent.MinutesAgo / 2.0)));
                if (error != null)
                {
                    throw new InvalidOperationException($"seed: answer of {personId}: {error}");
                }
            }
            if (sent.Terminated)
            {
                Terminate(org, main, when.AddMinutes(sent.MinutesAgo / 2.0));
            }
        }
    }
}
