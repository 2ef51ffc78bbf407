using HarmonyLib;
using IndustrialExpansion.Data;
using IndustrialExpansion.Research;
using Mafi;
using Mafi.Core.Mods;

namespace IndustrialExpansion
{
    /// <summary>
    /// The mod's start class. The game finds it in the mod's assembly, creates it and hands it the
    /// registrator.
    /// </summary>
    public class IndustrialExpansionMod : IMod
    {
        /// <summary>
        /// Harmony patches apply to the whole process, so they are applied once however often the
        /// mod is started.
        /// </summary>
        private static bool s_patchesApplied;

        public void RegisterPrototypes(ProtoRegistrator registrator)
        {
            Log.Info("[IndustrialExpansion] Registering prototypes");
            // Research comes last because its nodes unlock the protos that the data classes add.
            IModData[] modData = { new LogisticsData(), new RetainingWallData(), new SurfaceData(), new ShipsData(),
                new SurfaceResearchData(), new ExtraResearchData() };
            foreach (IModData data in modData)
            {
                data.RegisterData(registrator);
            }
            applyPatches();
        }

        private static void applyPatches()
        {
            if (s_patchesApplied)
            {
                return;
            }
            var harmony = new Harmony("IndustrialExpansion");
            foreach (string category in new[] { "LiftThroughputPatch", "SorterThroughputPatch", "ContractsTabPatch" })
            {
                harmony.PatchCategory(typeof(IndustrialExpansionMod).Assembly, category);
                Log.Info("[IndustrialExpansion] Applied patch category " + category);
            }
            s_patchesApplied = true;
        }
    }
}
