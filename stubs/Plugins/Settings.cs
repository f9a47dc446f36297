// Stand-in for Plugin.Settings (Xam.Plugins.Settings): values kept in memory for the life of the process.
using System.Collections.Concurrent;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new MemorySettings();

        class MemorySettings : ISettings
        {
            readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

            /// <summary>
            /// fileName is ignored: all values share one dictionary, while the real plugin keeps a
            /// store per fileName.
            /// </summary>
            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                return values.TryGetValue(key, out string value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                values[key] = value;
                return true;
            }
        }
    }
}
