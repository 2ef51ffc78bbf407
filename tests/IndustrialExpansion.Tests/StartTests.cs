/*
 * Checks that a started host has registered every id the mod declares, and that Harmony lists the
 * mod among the owners of its patches. Both tests share one host, which StartedModFixture starts
 * once for the whole class.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Mafi.Core.Economy;
using Mafi.Core.Factory.Lifts;
using Mafi.Core.Factory.Sorters;
using Mafi.Core.Game;
using Mafi.Core.Prototypes;
using Mafi.Core.World.Contracts;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Trading;
using Xunit;

namespace IndustrialExpansion.Tests
{
    public class StartedModFixture
    {
        public GameHost Host { get; } = TestHost.Start();
    }

    public class StartTests : IClassFixture<StartedModFixture>
    {
        private readonly GameHost m_host;

        public StartTests(StartedModFixture fixture) { m_host = fixture.Host; }

        [Fact]
        public void Every_id_of_ModIds_is_registered_under_its_own_type()
        {
            // Every public static field of every nested type of ModIds is read and cast to
            // Proto.ID; a field of any other type makes the cast throw.
            var ids = typeof(ModIds).GetNestedTypes().SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Select(field => (Proto.ID)field.GetValue(null)).ToList();

            Assert.Equal(31, ids.Count);
            foreach (Proto.ID id in ids)
            {
                Assert.True(m_host.ProtosDb.TryGetProto(id, out Proto proto), $"{id} is not registered");
                // The proto must be an instance of the type that the id's own type is declared in,
                // as StaticEntityProto.ID is declared in StaticEntityProto.
                Assert.IsAssignableFrom(id.GetType().DeclaringType, proto);
            }
        }

        [Fact]
        public void Harmony_reports_the_mods_patches()
        {
            MethodBase[] patched =
            {
                AccessTools.Method(typeof(Lift), "recomputeBufferSizeAndDelay"),
                AccessTools.Method(typeof(Sorter), "recomputeBufferSizeAndDelay"),
                AccessTools.Constructor(typeof(ContractsTab), new[] { typeof(UiContext), typeof(ContractsManager), typeof(SourceProductsAnalyzer),
                    typeof(Mafi.Unity.Ui.MessagesWindow.Controller), typeof(Mafi.Unity.Ui.World.WorldMapWindow.Controller) }),
            };
            foreach (MethodBase method in patched)
            {
                // Harmony's GetPatchInfo gives null for a method with no patches, so an unpatched
                // method fails here as well.
                Assert.Contains("IndustrialExpansion", Harmony.GetPatchInfo(method).Owners);
            }
        }
    }
}
