/*
 * Holds the prototype ids that the rest of the mod uses to register and look up its transports,
 * balancers, buildings, ships, surfaces, machines, products, recipes and research nodes, grouped
 * by kind in nested static classes. Most ids are built with nameof, so the id string is the field
 * name itself, and renaming a field changes the id it registers under. The research ids and
 * CargoShipsQueue use literal strings instead, so for them the field name and the id can change
 * independently. Each field is static readonly and typed with the id type of its prototype kind.
 */
using Mafi;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace IndustrialExpansion
{
    /// <summary>
    /// Collection of ProtoIDs over the whole mod.
    /// </summary>
    public static class ModIds
    {
        /// <summary>
        /// Tier 4 conveyor ids, both typed as static entity ids like the other placeable structures
        /// below.
        /// </summary>
        public static class Transports
        {
            // Transports
            public static readonly StaticEntityProto.ID LooseMaterialConveyorT4 = new StaticEntityProto.ID(nameof(LooseMaterialConveyorT4));
            public static readonly StaticEntityProto.ID FlatConveyorT4 = new StaticEntityProto.ID(nameof(FlatConveyorT4));


        }
        /// <summary>
        /// Balancers
        /// </summary>
        public static class Balancers
        {

            /// <summary>
            /// Twelve balancer ids: one each of Small, Medium, Large and Long for the UShape, Flat
            /// and Pipe families. A new size or family needs its own field here, following the same
            /// nameof pattern.
            /// </summary>
            public static readonly StaticEntityProto.ID SmallUShapeBalancer = new StaticEntityProto.ID(nameof(SmallUShapeBalancer));

            public static readonly StaticEntityProto.ID LargeUShapeBalancer = new StaticEntityProto.ID(nameof(LargeUShapeBalancer));
            public static readonly StaticEntityProto.ID MediumUShapeBalancer = new StaticEntityProto.ID(nameof(MediumUShapeBalancer));

            public static readonly StaticEntityProto.ID LongUShapeBalancer = new StaticEntityProto.ID(nameof(LongUShapeBalancer));

            public static readonly StaticEntityProto.ID SmallFlatBalancer = new StaticEntityProto.ID(nameof(SmallFlatBalancer));

            public static readonly StaticEntityProto.ID LargeFlatBalancer = new StaticEntityProto.ID(nameof(LargeFlatBalancer));
            public static readonly StaticEntityProto.ID MediumFlatBalancer = new StaticEntityProto.ID(nameof(MediumFlatBalancer));

            public static readonly StaticEntityProto.ID LongFlatBalancer = new StaticEntityProto.ID(nameof(LongFlatBalancer));
            public static readonly StaticEntityProto.ID SmallPipeBalancer = new StaticEntityProto.ID(nameof(SmallPipeBalancer));

            public static readonly StaticEntityProto.ID LargePipeBalancer = new StaticEntityProto.ID(nameof(LargePipeBalancer));
            public static readonly StaticEntityProto.ID MediumPipeBalancer = new StaticEntityProto.ID(nameof(MediumPipeBalancer));

            public static readonly StaticEntityProto.ID LongPipeBalancer = new StaticEntityProto.ID(nameof(LongPipeBalancer));
        }
        /// <summary>
        /// Ids of new buildings/entities added across the mod.
        /// </summary>
        public static class Buildings
        {
            /// <summary>
            /// Depot ids use the more specific CargoDepotProto.ID type, while the retaining wall
            /// uses the general static entity id.
            /// </summary>
            public static readonly CargoDepotProto.ID CargoDepotT5 = new CargoDepotProto.ID(nameof(CargoDepotT5));
            public static readonly CargoDepotProto.ID CargoDepotT6 = new CargoDepotProto.ID(nameof(CargoDepotT6));
            public static readonly StaticEntityProto.ID RetainingWallMedium = new StaticEntityProto.ID(nameof(RetainingWallMedium));
        }
        /// <summary>
        /// Ids of new cargo ships added across the mod.
        /// </summary>
        public static class Ships
        {
            /// <summary>
            /// Ships are dynamic entities, hence DynamicEntityProto.ID rather than a static entity
            /// id.
            /// </summary>
            public static readonly DynamicEntityProto.ID CargoShipT5 = new DynamicEntityProto.ID(nameof(CargoShipT5));
            public static readonly DynamicEntityProto.ID CargoShipT6 = new DynamicEntityProto.ID(nameof(CargoShipT6));
        }

        public static class TerrainMaterials
        {
            /// <summary>
            /// Plain Proto.ID, which SurfaceData passes both as the TerrainTileSurfaceProto id and
            /// to Proto.CreateStr, so the surface and its texts share one id.
            /// </summary>
            public static readonly Proto.ID DarkConcrete = new Proto.ID(nameof(DarkConcrete));
            public static readonly Proto.ID DarkReinforcedConcrete = new Proto.ID(nameof(DarkReinforcedConcrete));
        }

        /// <summary>
        /// Machines
        /// </summary>
        public static class Machines
        {

            public static readonly MachineProto.ID CargoShipDryDock = new MachineProto.ID(nameof(CargoShipDryDock));
        }

        /// <summary>
        /// Products
        /// </summary>
        public static class Products
        {
            /// <summary>
            /// The id string is a literal that differs from the field name. Renaming
            /// CargoShipsQueue therefore leaves the product id unchanged, while editing the string
            /// changes it.
            /// </summary>
            public static readonly ProductProto.ID CargoShipsQueue = new ProductProto.ID("Product_Virtual_CargoShip");
        }

        /// <summary>
        /// Recipes
        /// </summary>
        public static class Recipes
        {
            public static readonly RecipeProto.ID CargoShipRecipe = new RecipeProto.ID(nameof(CargoShipRecipe));
        }

        // Research Node Ids
        public static class Research
        {
            // Conveyor Belt Tier 4
            public static readonly ResearchNodeProto.ID ConveyorBeltsT4 = new ResearchNodeProto.ID("ConveyorBeltsT4");

            /// <summary>
            /// Research ids are literals that repeat the field name by hand instead of using
            /// nameof. A field rename does not update the id string, so the two can drift apart.
            /// </summary>
            public static readonly ResearchNodeProto.ID MoreBalancer = new ResearchNodeProto.ID("MoreBalancer");

            public static readonly ResearchNodeProto.ID Darker = new ResearchNodeProto.ID("Darker");
            public static readonly ResearchNodeProto.ID Darkerto = new ResearchNodeProto.ID("Darkerto");

            // More Ships
            public static readonly ResearchNodeProto.ID MoreShips = new ResearchNodeProto.ID("MoreShips");

            // More Retaining Wall
            public static readonly ResearchNodeProto.ID MoreRetainingWall = new ResearchNodeProto.ID("MoreRetainingWall");

            public static readonly ResearchNodeProto.ID BuildCargoShip = new ResearchNodeProto.ID("BuildCargoShip");
        }
    }
}
