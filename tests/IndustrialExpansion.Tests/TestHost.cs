global using Assert = Xunit.Assert;
using System.Linq;
using System.Reflection;
using Mafi.Core.Game;
using Xunit;

// Harmony patches and the mod's patch flag are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IndustrialExpansion.Tests
{
    /// <summary>Starts the mod the way the game does: through the stand-in's host start.</summary>
    internal static class TestHost
    {
        public static GameHost Start(bool disableAllProtoCosts = false, params Assembly[] modsLoadedBefore)
        {
            var host = new GameHost(disableAllProtoCosts);
            host.StartMods(modsLoadedBefore.Append(typeof(IndustrialExpansionMod).Assembly).ToArray());
            return host;
        }

        public static object GetField(object obj, string name) =>
            obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
    }
}
