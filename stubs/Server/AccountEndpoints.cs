// Alrerel back-end stand-in: sign-in (/auth/token, verification codes), profile, push, log out, check-in and places.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using static Alrerel.Server.AlrerelServer;

namespace Alrerel.Server
{
    /// <summary>
    /// Registers sign-in and account endpoints on two route groups: the open group needs no
    /// session, and on the secure group Me(http) gives the signed-in account. Token accepts a
    /// password, verification-code or refresh-token grant and returns one issued session per
    /// matching account. It marks a verification code as used once it succeeds. RequestCode limits
    /// requests per environment and address over a 15-minute window before it creates a six-digit
    /// code. All state sits in the shared Store and Env and is changed in place: push tokens,
    /// check-ins and sessions, with each action recorded through store.Log.
    /// </summary>
    public static class AccountEndpoints
    {
        public static void Map(RouteGroupBuilder open, RouteGroupBuilder secure, Store store, Env env)
        {
            open.MapPost("/auth/token", (Dictionary<string, string> body) => Token(store, env, new Dictionary<string, string>(body, StringComparer.OrdinalIgnoreCase)));

            open.MapPost("/api/verificationcode/verifyUser", (Dictionary<string, string> body) =>
                new { success = env.Accounts.Any(a => a.HasAddress(body.GetValueOrDefault("address"))) });
            open.MapPost("/api/verificationcode/request", (Dictionary<string, string> body) => RequestCode(store, env, body.GetValueOrDefault("address"), body.GetValueOrDefault("jailbroken")));
            open.MapGet("/api/verificationcode/request/{address}", (string address, string jailbroken) => RequestCode(store, env, address, jailbroken));

            secure.MapGet("/api/profile", (HttpContext http) => store.Profile(env, Me(http)));

            secure.MapGet("/api/logout/{deviceToken}/{userId}", (HttpContext http, string deviceToken, string userId) =>
            {
                var me = Me(http);
                if (userId != me.Id)
                {
                    return Fail(403, "You can only log out your own account.");
                }
                me.PushTokens.Remove(deviceToken);
                store.Sessions.Remove(http.Request.Headers.Authorization.ToString().Substring(7).Trim());
                store.Log(env, "logout", me, deviceToken);
                return Results.Json(new { success = true });
            });

            secure.MapPost("/api/push/register", (HttpContext http, JsonObject body) => RegisterPush(store, env, Me(http), body));
            secure.MapPost("/api/push/registerToken", (HttpContext http, JsonObject body) => RegisterPush(store, env, Me(http), body));

            secure.MapPost("/api/checkin/enable/place", (HttpContext http, JsonObject body) =>
            {
                var place = store.Places.FirstOrDefault(p => p.Id == body.Str("placeId"));
                var expiration = Expiration(body);
                if (place == null || expiration == null)
                {
                    return new { success = false };
                }
                return CheckIn(store, env, Me(http), new Checkin { PlaceId = place.Id, Address1 = place.Address1, City = place.City, State = place.State, Zip = place.Zip, Lat = place.Lat, Lng = place.Lon, Expiration = expiration });
            });
            secure.MapPost("/api/checkin/enable/latlng", (HttpContext http, JsonObject body) =>
            {
                var expiration = Expiration(body);
                var lat = (double?)body.P("lat");
                var lng = (double?)body.P("lng");
                if (expiration == null || lat == null || lng == null)
                {
                    return new { success = false };
                }
                var near = string.IsNullOrWhiteSpace(body.Str("addressLine1")) ? store.Nearest(lat.Value, lng.Value) : null;
                return CheckIn(store, env, Me(http), new Checkin
                {
                    Address1 = near?.Address1 ?? body.Str("addressLine1"),
                    City = near?.City ?? body.Str("city"),
                    State = near?.State ?? body.Str("state"),
                    Zip = near?.Zip ?? body.Str("zip"),
                    Lat = lat,
                    Lng = lng,
                    Expiration = expiration
                });
            });
            secure.MapGet("/api/checkin/disable", (HttpContext http) =>
            {
                var me = Me(http);
                var was = me.Checkin != null;
                me.Checkin = null;
                store.Log(env, "checkout", me);
                return new { success = was };
            });

            secure.MapGet("/api/place/autocomplete", (string input) =>
            {
                var words = (input ?? "").ToLowerInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                return store.Places
                    .Where(p => words.Length > 0 && words.All(w => $"{p.Formatted} {p.County} {p.Country}".ToLowerInvariant().Contains(w)))
                    .Take(10)
                    .Select(p => new { id = p.Id, description = p.Formatted })
                    .ToList();
            });
            secure.MapGet("/api/place/{id}", (string id) =>
            {
                var place = store.Places.FirstOrDefault(p => p.Id == id);
                return place == null ? Fail(404, "Place not found.") : Results.Json(place.Details());
            });
            secure.MapGet("/api/place/reverse/{lat}/{lon}", (string lat, string lon) =>
            {
                if (!double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var la) || !double.TryParse(lon, NumberStyles.Float, CultureInfo.InvariantCulture, out var lo))
                {
                    return Fail(400, "Latitude and longitude must be numbers.");
                }
                var place = store.Nearest(la, lo);
                return place == null ? Fail(404, "No place near this position.") : Results.Json(place.Details());
            });
        }

        private static IResult Token(Store store, Env env, Dictionary<string, string> body)
        {
            var grant = body.GetValueOrDefault("grant_type");
            List<Account> accounts;
            if (grant == "password")
            {
                var user = body.GetValueOrDefault("username")?.Trim();
                accounts = env.Accounts.Where(a => string.Equals(a.Username, user, StringComparison.OrdinalIgnoreCase) && a.Password == body.GetValueOrDefault("password")).ToList();
                if (accounts.Count == 0)
                {
                    store.Log(env, "login-failed", null, user);
                    return Fail(401, "Invalid username or password.");
                }
            }
            else if (grant == "verification_code")
            {
                var code = store.Codes.FirstOrDefault(c => c.Env == env.Name && c.Code == body.GetValueOrDefault("username")?.Trim() && !c.Used && c.Expires > DateTime.UtcNow);
                accounts = code == null ? new List<Account>() : env.Accounts.Where(a => a.HasAddress(code.Address)).ToList();
                if (accounts.Count == 0)
                {
                    store.Log(env, "login-failed", null, "code");
                    return Fail(401, "Invalid or expired verification code.");
                }
                code.Used = true;
                var device = body.GetValueOrDefault("devicetoken");
                foreach (var a in accounts.Where(a => !string.IsNullOrWhiteSpace(device) && device.Trim('0').Length > 0 && !a.PushTokens.Contains(device)))
                {
                    a.PushTokens.Add(device);
                }
            }
            else if (grant == "refresh_token")
            {
                var refresh = body.GetValueOrDefault("refresh_token");
                var session = store.Sessions.Values.FirstOrDefault(s => s.Env == env.Name && !string.IsNullOrEmpty(refresh) && s.RefreshToken == refresh && s.RefreshExpires > DateTime.UtcNow);
                if (session == null)
                {
                    return Fail(401, "Your session has expired. Please sign in again.");
                }
                // The refresh token stays good until it expires: the app keeps the tokens of its sign-in and renews from them
                // again after a restart.
                accounts = env.Accounts.Where(a => a.Id == session.AccountId).ToList();
            }
            else
            {
                return Fail(400, $"Unsupported grant type \"{grant}\".");
            }
            foreach (var a in accounts)
            {
                a.Jailbroken = body.GetValueOrDefault("jailbroken") == "True";
                store.Log(env, grant == "refresh_token" ? "refresh" : "login", a, grant);
            }
            return Results.Json(new { succeeded = true, result = accounts.Select(a => store.Issue(env, a)).ToList(), error = (string)null });
        }

        // Issues a code for a known email or phone (the console stands in for the mail and SMS gateway).
        private static IResult RequestCode(Store store, Env env, string address, string jailbroken)
        {
            address = address?.Trim() ?? "";
            var key = env.Name + ":" + address.ToLowerInvariant();
            var now = DateTime.UtcNow;
            var requests = store.CodeRequests.TryGetValue(key, out var list) ? list : store.CodeRequests[key] = new List<DateTime>();
            requests.RemoveAll(t => t < now.AddMinutes(-15));
            if (requests.Count >= store.CodeRequestLimit)
            {
                return Fail(429, "Too many code requests. Try again in 15 minutes.");
            }
            requests.Add(now);
            if (!env.Accounts.Any(a => a.HasAddress(address)))
            {
                store.Log(env, "code-unknown", null, address);
                return Results.Json(new { success = false });
            }
            var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            store.Codes.Add(new VerificationCode(env.Name, address, code, now.AddSeconds(store.CodeLifetimeSeconds)));
            store.Log(env, "code", null, $"{address} {code} jailbroken={jailbroken}");
            Console.WriteLine($"[alrerel-server] {env.Name}: verification code for {address}: {code}");
            return Results.Json(new { success = true });
        }

        private static object RegisterPush(Store store, Env env, Account me, JsonObject body)
        {
            var token = new[] { "token", "deviceToken", "pushToken", "registrationId", "handle" }.Select(k => body?.Str(k)).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
            if (token != null && !me.PushTokens.Contains(token))
            {
                me.PushTokens.Add(token);
            }
            me.PushRegistrations.Add(body?.ToJsonString() ?? "{}");
            store.Log(env, "push", me, token);
            return new { success = true };
        }

        private static DateTime? Expiration(JsonObject body)
        {
            var text = body.Str("expiration");
            if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out var when))
            {
                return null;
            }
            when = DateTime.SpecifyKind(when, DateTimeKind.Utc);
            return when > DateTime.UtcNow ? when : null;
        }

        private static object CheckIn(Store store, Env env, Account me, Checkin checkin)
        {
            me.Checkin = checkin;
            store.Log(env, "checkin", me, $"{checkin.Address1}, {checkin.City} until {checkin.Expiration:u}");
            return new { success = true };
        }
    }
}
