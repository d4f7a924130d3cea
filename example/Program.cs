/*
 * Runs one program as either end of a settings connection. With "serve", the other KEY=V1,V2
 * arguments become the declared keys of an ExampleServer, which stays registered until Enter is
 * read. Otherwise args[0] names a settings object on the server and args[1] picks get, set or
 * values.
 */
namespace Ixvera.IFace.Csi.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Plays both ends of the library: "serve KEY=V1,V2,..." registers a settings server until a line
    /// is read; "NAME get KEY...", "NAME set KEY=VALUE..." and "NAME values KEY" connect to it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool serve = args.Length > 0 && args[0] == "serve";
            string[] rest = args.Skip(serve ? 1 : 2).ToArray();
            // All is true when there are no arguments, so a bare "serve" registers a server with
            // no keys, and "NAME get" alone is accepted.
            bool pairs = rest.All(arg => arg.Contains('='));
            if (serve && pairs)
            {
                // Split with a count of 2 keeps any later '=' signs in the value: "a=1,2=3"
                // declares a with the values "1" and "2=3".
                CsiServerConnector.RegisterServer(new ExampleServer(rest.Select(arg => arg.Split('=', 2)).ToList()));
                Console.WriteLine("Serving; press Enter to stop.");
                Console.ReadLine();
                CsiServerConnector.UnregisterServer();
                return 0;
            }
            // Refuses "serve" with a bare argument, a missing command, "set" with an argument
            // lacking '=', and "values" with other than one key.
            if (serve || args.Length < 2 || !(args[1] == "get" || (args[1] == "set" && pairs) || (args[1] == "values" && rest.Length == 1)))
            {
                Console.Error.WriteLine("usage: serve KEY=V1,V2,... ... | NAME get KEY... | NAME set KEY=VALUE... | NAME values KEY");
                return 2;
            }
            ICsiServer server = CsiServerConnector.Connect();
            ISettings settings = server.GetSettingsServer(args[0]);
            if (args[1] == "get")
            {
                settings.GetSetting(rest.ToList()).ForEach(item => Console.WriteLine(item.Key + "=" + item.Value));
            }
            else if (args[1] == "set")
            {
                settings.SetSetting(rest.Select(arg => arg.Split('=', 2)).Select(pair => new SettingItem { Key = pair[0], Value = pair[1] }).ToList());
            }
            else
            {
                PossibleValues values = settings.GetPossibleValues(rest[0]);
                // Indexes Values by the position in SubKeys; ExampleSettings builds both from the
                // same list, so they line up.
                for (int i = 0; i < values.SubKeys.Count; i++)
                {
                    Console.WriteLine(values.SubKeys[i] + "=" + string.Join(",", values.Values[i]));
                }
            }
            CsiServerConnector.Disconnect(server);
            return 0;
        }
    }

    /// <summary>
    /// Hands out one in-memory settings object per name, made on first use.
    /// </summary>
    internal class ExampleServer : ICsiServer
    {
        private readonly List<string[]> mDeclared;
        private readonly Dictionary<string, ExampleSettings> mSettings = new Dictionary<string, ExampleSettings>();

        internal ExampleServer(List<string[]> declared)
        {
            mDeclared = declared;
        }

        public ISettings GetSettingsServer(string name)
        {
            lock (mSettings)
            {
                // The lock keeps two callers from each making an object for the same name.
                if (!mSettings.TryGetValue(name, out ExampleSettings settings))
                {
                    settings = new ExampleSettings(mDeclared);
                    mSettings[name] = settings;
                }
                return settings;
            }
        }
    }

    /// <summary>
    /// Settings that start with each declared key set to its first listed value.
    /// </summary>
    internal class ExampleSettings : ISettings
    {
        private readonly List<string[]> mDeclared;
        private readonly Dictionary<string, string> mItems;

        internal ExampleSettings(List<string[]> declared)
        {
            mDeclared = declared;
            // Each key starts at its first comma-separated value: "color=red,blue" gives color
            // "red". A key declared twice makes ToDictionary throw here, at the first
            // GetSettingsServer call rather than at registration.
            mItems = declared.ToDictionary(pair => pair[0], pair => pair[1].Split(',')[0]);
        }

        public List<SettingItem> GetSetting(List<string> keys)
        {
            lock (mItems)
            {
                // Unknown keys are skipped, so the result can be shorter than the request; it
                // keeps the request's order.
                return keys.Where(mItems.ContainsKey).Select(key => new SettingItem { Key = key, Value = mItems[key] }).ToList();
            }
        }

        public void SetSetting(List<SettingItem> items)
        {
            lock (mItems)
            {
                // Also adds undeclared keys; GetPossibleValues never lists them, since it reads
                // only the declared list.
                items.ForEach(item => mItems[item.Key] = item.Value);
            }
        }

        public PossibleValues GetPossibleValues(string key)
        {
            // Matches the key itself and the keys below it: "size" finds "size" and "size.unit"
            // but not "sizes".
            var found = mDeclared.Where(pair => pair[0] == key || pair[0].StartsWith(key + ".")).ToList();
            return new PossibleValues
            {
                SubKeys = found.Select(pair => pair[0]).ToList(),
                Values = found.Select(pair => pair[1].Split(',').ToList()).ToList(),
            };
        }
    }
}
