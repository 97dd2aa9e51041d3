// Stand-in of Acr.Settings: only the members Alrerel calls; values live in memory for the phone stand-in.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Acr.Settings
{
    public interface ISettings
    {
        T Get<T>(string key, T defaultValue = default(T));
        void Set<T>(string key, T value);
        bool Remove(string key);
        bool Contains(string key);
        void Clear(params string[] keysToPreserve);
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; set; } = new SettingsImpl();
    }

    /// <summary>The phone's app preferences: values are kept as the app hands them and converted when read.</summary>
    public class SettingsImpl : ISettings
    {
        /// <summary>The store itself, by key (a test may look in it or seed it).</summary>
        public ConcurrentDictionary<string, object> Values { get; } = new ConcurrentDictionary<string, object>();

        public T Get<T>(string key, T defaultValue = default(T))
        {
            if (!Values.TryGetValue(key, out var value) || value == null)
            {
                return defaultValue;
            }
            return (T)Convert(value, typeof(T));
        }

        public void Set<T>(string key, T value)
        {
            if (value == null)
            {
                Remove(key);
            }
            else
            {
                // The value stays in this process's memory as the very object handed in, so it is
                // gone when the process exits, whereas Acr.Settings writes values to the
                // platform's preferences store.
                Values[key] = value;
            }
        }

        public bool Remove(string key)
        {
            return Values.TryRemove(key, out _);
        }

        public bool Contains(string key)
        {
            return Values.ContainsKey(key);
        }

        public void Clear(params string[] keysToPreserve)
        {
            foreach (var key in Values.Keys.Where(k => keysToPreserve == null || !keysToPreserve.Contains(k)).ToList())
            {
                Values.TryRemove(key, out _);
            }
        }

        private static object Convert(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return value is DateTime date ? date.ToString("o", CultureInfo.InvariantCulture) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (target.IsEnum)
            {
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            }
            if (value is string text)
            {
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFromInvariantString(text);
                }
            }
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
