// Stand-in for the game: the ids and cost templates of the base game that the mod looks up.
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Entities.Static;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace Mafi.Base
{
    /// <summary>
    /// The game's Ids class has far more entries in each of these groups, so an id that is absent
    /// here can still exist in the game.
    /// </summary>
    public static class Ids
    {
        public static class IoPortShapes
        {
            public static readonly Proto.ID FlatConveyor = new("FlatConveyor");
            public static readonly Proto.ID LooseMaterialConveyor = new("LooseMaterialConveyor");
            public static readonly Proto.ID Pipe = new("Pipe");
        }

        public static class Transports
        {
            public static readonly StaticEntityProto.ID FlatConveyorT3 = new("FlatConveyorT3");
            public static readonly StaticEntityProto.ID LooseMaterialConveyorT3 = new("LooseMaterialConveyorT3");
        }

        public static class ToolbarCategories
        {
            public static readonly Proto.ID Transports_Flat = new("Transports_Flat");
            public static readonly Proto.ID Transports_Loose = new("Transports_Loose");
            public static readonly Proto.ID Transports_Fluid = new("Transports_Fluid");
        }

        public static class Buildings
        {
            public static readonly StaticEntityProto.ID RetainingWallStraight1 = new("RetainingWallStraight1");
            public static readonly StaticEntityProto.ID RetainingWallStraight4 = new("RetainingWallStraight4");
            public static readonly CargoDepotProto.ID CargoDepotT4 = new("CargoDepotT4");
        }

        public static class Research
        {
            public static readonly ResearchNodeProto.ID CustomSurfaces = new("CustomSurfaces");
            public static readonly ResearchNodeProto.ID RocketAssemblyAndLaunch = new("RocketAssemblyAndLaunch");
            public static readonly ResearchNodeProto.ID ConveyorBeltsT3 = new("ConveyorBeltsT3");
            public static readonly ResearchNodeProto.ID Balancers = new("Balancers");
            public static readonly ResearchNodeProto.ID RetainingWalls = new("RetainingWalls");
            public static readonly ResearchNodeProto.ID CargoDepotT4 = new("CargoDepotT4Research");
        }

        public static class Products
        {
            public static readonly ProductProto.ID ConcreteSlab = new("ConcreteSlab");
            public static readonly ProductProto.ID Steel = new("Steel");
            public static readonly ProductProto.ID Diesel = new("Diesel");
            public static readonly ProductProto.ID Hydrogen = new("Hydrogen");
            public static readonly ProductProto.ID HeavyOil = new("HeavyOil");
        }

        public static class Ships
        {
            public static readonly Proto.ID CargoShipFluidModule = new("CargoShipFluidModule");
            public static readonly Proto.ID CargoShipLooseModule = new("CargoShipLooseModule");
            public static readonly Proto.ID CargoShipUnitModule = new("CargoShipUnitModule");
        }
    }

    public static class Costs
    {
        public static class Transports
        {
            public static readonly Electricity ConveyorT3ElectricityPer100 = new Electricity(30);
        }

        public static class Buildings
        {
            public static readonly EntityCostsTpl RetainingWall2 = new EntityCostsTpl((Ids.Products.ConcreteSlab, 20), (Ids.Products.Steel, 4));
        }
    }
}

namespace Mafi.Core
{
    public static class IdsCore
    {
        public static class ToolbarCategories
        {
            public static readonly Proto.ID Terraforming = new("Terraforming");
        }
    }
}
