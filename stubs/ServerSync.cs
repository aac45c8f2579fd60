// Stand-in for ServerSync, which sends a server's config values to its clients over the game's
// network. With no network here it only keeps the entries it is given.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public readonly List<object> Entries = new();

        public ConfigSync(string name)
        {
        }

        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }

        public void AddConfigEntry<T>(ConfigEntry<T> entry) => Entries.Add(entry);
    }
}
