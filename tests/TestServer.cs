/*
 * Gives the tests an ICsiServer whose settings live in plain dictionaries that the tests can read
 * and change directly.
 */
namespace Ixvera.IFace.Csi.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The server application of the tests: one in-memory settings object per name.
    /// </summary>
    internal class TestServer : ICsiServer
    {
        internal readonly Dictionary<string, TestSettings> Settings = new Dictionary<string, TestSettings>();

        public ISettings GetSettingsServer(string name)
        {
            if (!Settings.TryGetValue(name, out TestSettings settings))
            {
                settings = new TestSettings();
                // Preset so the tests can check which settings object a call reached.
                settings.Items["name"] = name;
                Settings[name] = settings;
            }
            return settings;
        }
    }

    internal class TestSettings : ISettings
    {
        internal readonly Dictionary<string, string> Items = new Dictionary<string, string>();

        internal PossibleValues Possible = new PossibleValues();

        public List<SettingItem> GetSetting(List<string> keys)
        {
            // Indexing throws for a key that was never set, so the tests ask only for keys they
            // have set, or for "name".
            return keys.Select(key => new SettingItem { Key = key, Value = Items[key] }).ToList();
        }

        public void SetSetting(List<SettingItem> items)
        {
            items.ForEach(item => Items[item.Key] = item.Value);
        }

        public PossibleValues GetPossibleValues(string key)
        {
            // Throws for the key "fail" so a test can make a server call fail; any other key
            // returns whatever Possible the test set.
            return key == "fail" ? throw new ArgumentException(key) : Possible;
        }
    }
}
