// Stand-in for the host's SDK: its settings, read from the JSON object that the host is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);

        string DataDir();
    }

    /// <summary>Settings by key; they stay as given for the whole run, so no change is ever raised.</summary>
    public class GlobalAppSettings : IGlobalAppSettingsSnapshot
    {
        private readonly Dictionary<string, JsonElement> values;

        public GlobalAppSettings(string json)
        {
            values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json ?? "{}");
        }

        public IGlobalAppSettingsSnapshot GetSnapshot() => this;

        /// <summary>The settings do not change here, so every snapshot is the same.</summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(object context, bool refresh) => this;

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged) => new Subscription();

        public T Get<T>(string key) => values.TryGetValue(key, out var value) ? value.Deserialize<T>() : default;

        private sealed class Subscription : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public string DataDir() => Get<string>("DataDir") ?? Path.Combine(Path.GetTempPath(), "plugins-example");
    }
}
