// Stand-in for the Steam client library (Steamworks, Steamworks.Data). No Steam client runs here:
// Init fails as it does when Steam is not running, the client stays invalid, and stats and
// achievements have nothing to store to.
using System;

namespace Steamworks
{
    public static class SteamClient
    {
        public static bool IsValid => false;
        public static string Name => "";

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            throw new Exception("SteamApi_Init failed: Steam is not running");
        }

        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamUserStats
    {
        public static bool StoreStats() { return false; }
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        public string Identifier { get; }

        public Achievement(string name) { Identifier = name; }

        public bool State => false;
        public bool Trigger(bool apply = true) { return false; }
        public bool Clear() { return false; }
    }

    public struct Stat
    {
        public string Name { get; }

        public Stat(string name) { Name = name; }

        public int GetInt() { return 0; }
        public bool Set(int val) { return false; }
        public bool Add(int val) { return false; }
    }
}
