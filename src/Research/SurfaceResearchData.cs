/*
 * Adds two research nodes, each unlocking one darker surface material. RegisterData forwards to
 * RegisterNewSurfaces. That method builds a node under CustomSurfaces for dark concrete and a node
 * under RocketAssemblyAndLaunch for dark reinforced concrete, both at the CustomSurfaces cost.
 */
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Research;
using Mafi.Core.Buildings.Cargo.Modules.Depot;
using Mafi.Core.Ports.Io;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Terrain;
using Mafi.Core.World.Contracts;

namespace IndustrialExpansion.Research {
    internal class SurfaceResearchData : IModData {
        public void RegisterData(ProtoRegistrator registrator)
        {
            RegisterNewSurfaces(registrator);
        }

        public static void RegisterNewSurfaces(ProtoRegistrator registrator) {
            // GetOrThrow throws if the parent node is not yet registered, so this must run after
            // the base research tree exists.
            ResearchNodeProtoBuilder.State state = registrator.ResearchNodeProtoBuilder.Start(
                     "Darker!",
                     ModIds.Research.Darker,
                     ResearchCosts.CustomSurfaces,
                     "title of a research node in the research tree").Description("Unlocks new darker variant of the concrete surfaces.", "description of a research node in the research tree").SetGridPosition(new Vector2i(32, 3))
                 .AddParents(new ResearchNodeProto[1]
                 {
          registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(Ids.Research.CustomSurfaces)
                 });
            state.AddSurfaceToUnlock(ModIds.TerrainMaterials.DarkConcrete);
            // BuildAndAdd registers the node only after its surface unlock is attached.
            state.BuildAndAdd();

            // Same steps as above, placed at (132, 18) under a different parent.
            ResearchNodeProtoBuilder.State stateReinforced = registrator.ResearchNodeProtoBuilder.Start(
                     "Darker to!",
                     ModIds.Research.Darkerto,
                     ResearchCosts.CustomSurfaces,
                     "title of a research node in the research tree").Description("Unlocks new darker variant of the reinforced surfaces.", "description of a research node in the research tree").SetGridPosition(new Vector2i(132, 18))
                 .AddParents(new ResearchNodeProto[1]
                 {
          registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(Ids.Research.RocketAssemblyAndLaunch)
                 });
            stateReinforced.AddSurfaceToUnlock(ModIds.TerrainMaterials.DarkReinforcedConcrete);
            stateReinforced.BuildAndAdd();
        }
    }



}
