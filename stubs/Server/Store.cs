// Alrerel back-end stand-in: the in-memory store, loaded from seed.json at start, and its data types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Alrerel.Server
{
    public class Store
    {
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private int _nextId = 1000;

        public int TokenLifetimeSeconds { get; set; } = 900;
        public int RefreshLifetimeSeconds { get; set; } = 30 * 24 * 3600;
        public int CodeLifetimeSeconds { get; set; } = 600;
        public int CodeRequestLimit { get; set; } = 5;
        public string EmergencyVersion { get; set; }
        public List<EmergencyNumber> EmergencyNumbers { get; set; } = new();
        public List<Place> Places { get; set; } = new();
        public Dictionary<string, Env> Environments { get; set; } = new();

        [JsonIgnore] public Dictionary<string, Session> Sessions { get; } = new();
        [JsonIgnore] public List<VerificationCode> Codes { get; } = new();
        [JsonIgnore] public Dictionary<string, List<DateTime>> CodeRequests { get; } = new();
        [JsonIgnore] public Dictionary<string, Photo> Photos { get; } = new();
        [JsonIgnore] public List<ServerEvent> Events { get; } = new();

        public Env Env(string name) => Environments[name];

        public static Store Load(string seedPath = null)
        {
            string json;
            if (seedPath != null)
            {
                json = File.ReadAllText(seedPath);
            }
            else
            {
                var file = Path.Combine(AppContext.BaseDirectory, "seed.json");
                if (File.Exists(file))
                {
                    json = File.ReadAllText(file);
                }
                else
                {
                    using var stream = typeof(Store).Assembly.GetManifestResourceStream("Alrerel.Server.seed.json");
                    using var reader = new StreamReader(stream);
                    json = reader.ReadToEnd();
                }
            }
            var store = JsonSerializer.Deserialize<Store>(json, Json.Options);
            store.Prepare();
            return store;
        }

        // Runs a read (or a change) of the store while no request is being served.
        public T Read<T>(Func<Store, T> read)
        {
            _gate.Wait();
            try
            {
                return read(this);
            }
            finally
            {
                _gate.Release();
            }
        }

        public async ValueTask<object> Gate(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            await _gate.WaitAsync();
            try
            {
                return await next(context);
            }
            finally
            {
                _gate.Release();
            }
        }

        public string NewId(string prefix) => prefix + Interlocked.Increment(ref _nextId);

        public int NewNumber() => Interlocked.Increment(ref _nextId);

        public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        public void Log(Env env, string kind, Account account, string detail = null)
        {
            Events.Add(new ServerEvent(DateTime.UtcNow, env?.Name, kind, account?.Id, detail));
        }

        public Account Authenticate(HttpContext http, Env env, out string error)
        {
            error = "Sign in required.";
            var header = http.Request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || header.Length <= 7)
            {
                return null;
            }
            if (!Sessions.TryGetValue(header.Substring(7).Trim(), out var session) || session.Env != env.Name)
            {
                error = "Unknown access token. Please sign in again.";
                return null;
            }
            if (session.Expires <= DateTime.UtcNow)
            {
                error = "Your session has expired. Please sign in again.";
                return null;
            }
            return env.Accounts.FirstOrDefault(a => a.Id == session.AccountId);
        }

        public object Issue(Env env, Account account)
        {
            var now = DateTime.UtcNow;
            var session = new Session(NewToken(), env.Name, account.Id, now.AddSeconds(TokenLifetimeSeconds), now.AddSeconds(RefreshLifetimeSeconds)) { RefreshToken = NewToken() };
            Sessions[session.AccessToken] = session;
            return new { accessToken = session.AccessToken, refreshToken = session.RefreshToken, expiresIn = TokenLifetimeSeconds, profile = Profile(env, account) };
        }

        public object Profile(Env env, Account a)
        {
            if (a.Checkin?.Expiration != null && a.Checkin.Expiration <= DateTime.UtcNow)
            {
                a.Checkin = null;
            }
            var c = a.Checkin;
            return new
            {
                id = a.Id,
                environment = env.ProfileEnvironment,
                customEnvironment = (string)null,
                firstName = a.FirstName,
                fullName = a.FullName,
                organization = a.Organization,
                position = a.Position,
                locale = a.Locale,
                features = a.Features,
                checkin = c == null ? null : new { address1 = c.Address1, city = c.City, state = c.State, zip = c.Zip, expiration = c.Expiration }
            };
        }

        public Place Nearest(double lat, double lon)
        {
            return Places.OrderBy(p => Distance(lat, lon, p.Lat, p.Lon)).FirstOrDefault();
        }

        public static double Distance(double lat1, double lon1, double lat2, double lon2)
        {
            double r(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lon2 - lon1) / 2), 2);
            return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private void Prepare()
        {
            foreach (var (name, env) in Environments)
            {
                env.Name = name;
                foreach (var org in env.Orgs)
                {
                    foreach (var template in org.Templates)
                    {
                        NotificationLogic.Normalize(template, org);
                    }
                    foreach (var voice in org.VoiceFiles)
                    {
                        voice.Audio = Wav.Tone(voice.Seconds);
                    }
                    foreach (var sent in org.Sent)
                    {
                        NotificationLogic.Replay(this, env, org, sent);
                    }
                }
            }
        }
    }

    public class Env
    {
        public string Name { get; set; }
        public string ProfileEnvironment { get; set; } = "US";
        public string CommandCenter { get; set; }
        public List<Account> Accounts { get; set; } = new();
        public List<Org> Orgs { get; set; } = new();
        public List<Lookout> Lookouts { get; set; } = new();
        public List<SosAlert> SosAlerts { get; set; } = new();

        public Org OrgOf(Account a) => Orgs.First(o => o.Name == a.Organization);

        public Account AccountOf(string personId, Org org) => Accounts.FirstOrDefault(a => a.PersonId == personId && a.Organization == org.Name);
    }

    public class Account
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string FirstName { get; set; }
        public string FullName { get; set; }
        public string Organization { get; set; }
        public string Position { get; set; }
        public string Locale { get; set; } = "en_US";
        public string PersonId { get; set; }
        public bool CanInitiate { get; set; }
        public bool CanEdit { get; set; }
        public List<string> Divisions { get; set; } = new();
        public List<string> Features { get; set; } = new();
        public Checkin Checkin { get; set; }
        public List<string> PushTokens { get; set; } = new();
        public List<string> PushRegistrations { get; set; } = new();
        public bool Jailbroken { get; set; }

        public bool HasAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            if (address.Contains('@'))
            {
                return string.Equals(Email, address.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            var digits = new string(address.Where(char.IsDigit).ToArray());
            return digits.Length > 0 && Phone != null && new string(Phone.Where(char.IsDigit).ToArray()) == digits;
        }
    }

    public class Checkin
    {
        public string PlaceId { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public DateTime? Expiration { get; set; }
    }

    public class Org
    {
        public string Name { get; set; }
        public List<JsonObject> Locales { get; set; } = new();
        public List<string> Devices { get; set; } = new();
        public Division Divisions { get; set; }
        public List<Person> People { get; set; } = new();
        public List<Group> Groups { get; set; } = new();
        public List<JsonObject> Templates { get; set; } = new();
        public List<VoiceFile> VoiceFiles { get; set; } = new();
        public List<Sent> Sent { get; set; } = new();
        public List<InboxEntry> Inbox { get; set; } = new();
        public List<ReportRecord> Reports { get; set; } = new();

        public JsonObject Template(string id) => Templates.FirstOrDefault(t => t.Str("id") == id);

        // The division ids from the root down to the division, or null when it is not in the tree.
        public List<string> PathTo(string id, Division node = null, List<string> path = null)
        {
            node ??= Divisions;
            path = new List<string>(path ?? new List<string>()) { node.Id };
            if (node.Id == id)
            {
                return path;
            }
            return node.Children.Select(c => PathTo(id, c, path)).FirstOrDefault(p => p != null);
        }

        public Division FindDivision(string id, Division node = null)
        {
            node ??= Divisions;
            return node.Id == id ? node : node.Children.Select(c => FindDivision(id, c)).FirstOrDefault(d => d != null);
        }

        public bool MayUse(Account a, string divisionId)
        {
            var path = divisionId == null ? null : PathTo(divisionId);
            return path != null && (a.Divisions.Count == 0 || path.Any(a.Divisions.Contains));
        }

        public Division Tree(Func<string, bool> selectable, Division node = null)
        {
            node ??= Divisions;
            return new Division { Id = node.Id, Description = node.Description, Selectable = selectable(node.Id), Children = node.Children.Select(c => Tree(selectable, c)).ToList() };
        }

        public Person Person(string id) => People.FirstOrDefault(p => p.Id == id);

        public Group Group(string id) => Groups.FirstOrDefault(g => g.Id == id);

        // People (and the members of groups) behind a list of recipient ids, each once, in order.
        public List<string> Expand(IEnumerable<string> ids)
        {
            var result = new List<string>();
            foreach (var id in ids.Where(i => i != null))
            {
                var members = Group(id)?.Members ?? (Person(id) != null ? new List<string> { id } : new List<string>());
                result.AddRange(members.Where(m => !result.Contains(m)));
            }
            return result;
        }
    }

    public class Division
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public bool? Selectable { get; set; }
        public bool Selected { get; set; }
        public List<Division> Children { get; set; } = new();
    }

    public record Person(string Id, string Name, string EmployeeId, string UserName, string Division);

    public record Group(string Id, string Name, List<string> Members);

    // A notification sent at seed time: one template, or several as a group notification.
    public class Sent
    {
        public string Template { get; set; }
        public List<string> Templates { get; set; }
        public string Title { get; set; }
        public string By { get; set; }
        public int MinutesAgo { get; set; }
        public Dictionary<string, string> Values { get; set; } = new();
        public Dictionary<string, List<JsonElement>> Answers { get; set; } = new();
        public bool Terminated { get; set; }
    }

    public class InboxEntry
    {
        public string Id { get; set; }
        public string ReportId { get; set; }
        public string RecipientId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Initiator { get; set; }
        public DateTime SentOn { get; set; }
        public JsonArray Options { get; set; }
        public bool Read { get; set; }
        public int? Response { get; set; }
        public List<ChosenResponse> Answers { get; set; }
        public string ResponseText { get; set; }
        public DateTime? RespondedOn { get; set; }
        public double? Lat { get; set; }
        public double? Lng { get; set; }
        public string DeviceAddress { get; set; }
    }

    public record ChosenResponse(int? Response, string FreeForm);

    public class ReportRecord
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string TemplateId { get; set; }
        public string InitiatorId { get; set; }
        public string InitiatedBy { get; set; }
        public string Division { get; set; }
        public string Message { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime? CompletedOn { get; set; }
        public bool SendToMe { get; set; }
        public List<string> OptionTexts { get; set; } = new();
        public List<string> Children { get; set; } = new();
        public string ParentId { get; set; }
    }

    public class VoiceFile
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Locale { get; set; }
        public int Type { get; set; }
        public string FileName { get; set; }
        public double Seconds { get; set; }
        [JsonIgnore] public byte[] Audio { get; set; }
    }

    public class Lookout
    {
        public string Id { get; set; }
        public string SenderId { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string LookoutAddressDetail { get; set; }
        public PlaceDetails LookoutAddress { get; set; }
        public PlaceDetails SenderAddress { get; set; }
        public List<string> Photos { get; set; } = new();
        public DateTime CreatedTime { get; set; }
    }

    public record PlaceDetails(string FullFormattedAddress, string Number, string Street, string City, string State, string Zip, string Province, string Country, double Longitude, double Latitude);

    public record Photo(string LookoutId, string ContentType, byte[] Bytes);

    public record SosAlert(string AccountId, double? Latitude, double? Longitude, string Address, DateTime Time);

    public record Place(string Id, string Name, string Number, string Street, string City, string County, string State, string Zip, string Country, double Lat, double Lon)
    {
        public string Address1 => $"{Number} {Street}".Trim();

        public string Formatted => $"{Name}, {Address1}, {City}, {State} {Zip}".Replace(" ,", ",").Trim();

        public object Details() => new
        {
            id = Id,
            formattedAddress = Formatted,
            city = City,
            county = County,
            state = State,
            country = Country,
            location = new { latitude = Lat, longitude = Lon }
        };

        public PlaceDetails ToPlaceDetails(double? lat, double? lon) => new PlaceDetails(Formatted, Number, Street, City, State, Zip, State, Country, lon ?? Lon, lat ?? Lat);
    }

    public record EmergencyNumber(string Name, string Code, string Number);

    public record Session(string AccessToken, string Env, string AccountId, DateTime Expires, DateTime RefreshExpires)
    {
        public string RefreshToken { get; set; }
    }

    public record VerificationCode(string Env, string Address, string Code, DateTime Expires)
    {
        public bool Used { get; set; }
    }

    public record ServerEvent(DateTime Time, string Env, string Kind, string AccountId, string Detail);

    public static class Json
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        public static JsonNode P(this JsonNode node, string name)
        {
            if (node is JsonObject o)
            {
                foreach (var kv in o)
                {
                    if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return kv.Value;
                    }
                }
            }
            return null;
        }

        public static string Str(this JsonNode node, string name)
        {
            var v = node.P(name) as JsonValue;
            return v == null ? null : v.TryGetValue(out string s) ? s : v.ToJsonString();
        }

        public static int? Int(this JsonNode node, string name, IList<string> names = null)
        {
            var v = node.P(name) as JsonValue;
            if (v == null)
            {
                return null;
            }
            if (v.TryGetValue(out int i))
            {
                return i;
            }
            if (v.TryGetValue(out string s))
            {
                return int.TryParse(s, out i) ? i : names?.Select(n => n.ToUpperInvariant()).ToList().IndexOf(s.ToUpperInvariant()) is int k && k >= 0 ? k : null;
            }
            return v.TryGetValue(out double d) ? (int)d : null;
        }

        public static bool Bool(this JsonNode node, string name)
        {
            var v = node.P(name) as JsonValue;
            return v != null && (v.TryGetValue(out bool b) ? b : v.TryGetValue(out string s) && bool.TryParse(s, out b) && b);
        }

        public static IEnumerable<JsonNode> Items(this JsonNode node, string name)
        {
            return (node.P(name) as JsonArray)?.Where(x => x != null) ?? Enumerable.Empty<JsonNode>();
        }

        // Sets a property, replacing any spelling of it that differs only in case.
        public static void Put(this JsonObject o, string name, JsonNode value)
        {
            foreach (var key in o.Select(kv => kv.Key).Where(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                o.Remove(key);
            }
            o[name] = value;
        }

        public static JsonNode ToNode(object value) => JsonSerializer.SerializeToNode(value, Options);
    }

    // A short 16-bit mono WAV (a tone) for the seeded voice files.
    public static class Wav
    {
        public static byte[] Tone(double seconds, int rate = 8000)
        {
            var samples = (int)(Math.Max(seconds, 0.1) * rate);
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);
            w.Write("RIFF"u8.ToArray());
            w.Write(36 + samples * 2);
            w.Write("WAVEfmt "u8.ToArray());
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write("data"u8.ToArray());
            w.Write(samples * 2);
            for (var i = 0; i < samples; i++)
            {
                w.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 8000));
            }
            w.Flush();
            return ms.ToArray();
        }
    }
}
