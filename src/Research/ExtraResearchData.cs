using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes.Research;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace IndustrialExpansion.Research {
    /// <summary>
    /// Mod data entry point. It adds the research nodes that unlock the mod's conveyors, balancers,
    /// retaining wall, cargo depots and cargo ship dry dock.
    /// </summary>
    internal class ExtraResearchData : IModData {
        public void RegisterData(ProtoRegistrator registrator)
        {
            // The tier 4 node is left out when LogisticsData skipped its own tier 4 conveyors.
            if (registrator.PrototypesDb.TryGetProto<TransportProto>(ModIds.Transports.FlatConveyorT4, out _)) {
                RegisterNode(registrator, "Conveyor Belts IV", ModIds.Research.ConveyorBeltsT4, ResearchCosts.Logistics,
                    "Unlocks faster flat and U-shape conveyor belts.", new Vector2i(40, 3), Ids.Research.ConveyorBeltsT3,
                    ModIds.Transports.FlatConveyorT4, ModIds.Transports.LooseMaterialConveyorT4);
            }

            RegisterNode(registrator, "More Balancers", ModIds.Research.MoreBalancer, ResearchCosts.Logistics,
                "Unlocks small, medium, large and long balancers for flat belts, U-shape belts and pipes.", new Vector2i(40, 6), Ids.Research.Balancers,
                ModIds.Balancers.SmallFlatBalancer, ModIds.Balancers.MediumFlatBalancer, ModIds.Balancers.LargeFlatBalancer, ModIds.Balancers.LongFlatBalancer,
                ModIds.Balancers.SmallUShapeBalancer, ModIds.Balancers.MediumUShapeBalancer, ModIds.Balancers.LargeUShapeBalancer, ModIds.Balancers.LongUShapeBalancer,
                ModIds.Balancers.SmallPipeBalancer, ModIds.Balancers.MediumPipeBalancer, ModIds.Balancers.LargePipeBalancer, ModIds.Balancers.LongPipeBalancer);

            RegisterNode(registrator, "More Retaining Walls", ModIds.Research.MoreRetainingWall, ResearchCosts.Buildings,
                "Unlocks a medium retaining wall.", new Vector2i(40, 9), Ids.Research.RetainingWalls,
                ModIds.Buildings.RetainingWallMedium);

            RegisterNode(registrator, "More Ships", ModIds.Research.MoreShips, ResearchCosts.Buildings,
                "Unlocks larger cargo depots for ships with 10 and 12 modules.", new Vector2i(40, 12), Ids.Research.CargoDepotT4,
                ModIds.Buildings.CargoDepotT5, ModIds.Buildings.CargoDepotT6);

            // This node hangs off MoreShips above, so it must be registered after it.
            RegisterNode(registrator, "Build Cargo Ship", ModIds.Research.BuildCargoShip, ResearchCosts.Buildings,
                "Unlocks a dry dock that builds new cargo ships.", new Vector2i(44, 12), ModIds.Research.MoreShips,
                ModIds.Machines.CargoShipDryDock);
        }

        /// <summary>
        /// GetOrThrow makes registration fail if the parent is not registered yet, and BuildAndAdd
        /// fails if a proto to unlock is missing.
        /// </summary>
        private static ResearchNodeProto RegisterNode(ProtoRegistrator registrator, string title, ResearchNodeProto.ID id, int cost,
            string description, Vector2i gridPosition, ResearchNodeProto.ID parentId, params Proto.ID[] protosToUnlock) {
            ResearchNodeProtoBuilder.State state = registrator.ResearchNodeProtoBuilder.Start(
                     title,
                     id,
                     cost,
                     "title of a research node in the research tree").Description(description, "description of a research node in the research tree").SetGridPosition(gridPosition)
                 .AddParents(new ResearchNodeProto[1]
                 {
          registrator.PrototypesDb.GetOrThrow<ResearchNodeProto>(parentId)
                 });
            foreach (Proto.ID protoId in protosToUnlock) {
                state.AddProtoToUnlock(protoId);
            }
            return state.BuildAndAdd();
        }
    }
}
