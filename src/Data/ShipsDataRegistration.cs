using IndustrialExpansion.Helper.CargoShipDryDock;
using Mafi;
using Mafi.Base;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Mods;
using Mafi.Core.Ports.Io;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;

namespace IndustrialExpansion.Data
{
    /// <summary>
    /// Registers cargo depots V and VI, cargo ships V and VI, and the dry dock that builds new cargo
    /// ships.
    /// </summary>
    internal partial class ShipsData
    {
        /// <summary>
        /// "?A+" is input port A; as in the balancer layouts, '?' becomes the flat conveyor's port
        /// char before parsing. "|3|" is a machine tile.
        /// </summary>
        private static readonly string[] dryDockLayout =
        {
            "?A+|3||3||3||3|",
            "?B+|3||3||3||3|",
            "   |3||3||3||3|"
        };

        public void RegisterData(ProtoRegistrator registrator)
        {
            Log.Info("[IndustrialExpansion] ShipsData: Registering larger cargo depots and ships");
            ProtosDb protosDb = registrator.PrototypesDb;
            // Depot IV must be registered already; its next tier becomes depot V.
            CargoDepotProto depotT4 = protosDb.GetOrThrow<CargoDepotProto>(Ids.Buildings.CargoDepotT4);
            CargoDepotProto depotT5 = RegisterDepot(protosDb, depotT4, ModIds.Buildings.CargoDepotT5, "Cargo depot V", 10);
            CargoDepotProto depotT6 = RegisterDepot(protosDb, depotT4, ModIds.Buildings.CargoDepotT6, "Cargo depot VI", 12);
            depotT4.SetNextTier(depotT5, true);
            depotT5.SetNextTier(depotT6, true);

            RegisterShip(registrator, ModIds.Ships.CargoShipT5, "Cargo ship V", 10);
            RegisterShip(registrator, ModIds.Ships.CargoShipT6, "Cargo ship VI", 12);
            RegisterCargoShipDryDock(registrator);
        }

        /// <summary>
        /// A depot with more module slots; everything else is depot IV's.
        /// </summary>
        private static CargoDepotProto RegisterDepot(ProtosDb protosDb, CargoDepotProto source, CargoDepotProto.ID id, string name, int modulesCount)
        {
            CargoDepotProto depot = protosDb.Add(new CargoDepotProto(id,
                Proto.CreateStr(id, name, $"Cargo depot with {modulesCount} module slots for larger cargo ships.", "name of cargo depot"),
                source.Layout, source.Costs, modulesCount, source.Graphics));
            Log.Info($"[IndustrialExpansion] ShipsData: {name} prototype registered");
            return depot;
        }

        /// <summary>
        /// One fuel option per fuel. Diesel is the baseline; hydrogen carries more energy, so less of
        /// it is needed, and heavy oil is used in a smaller amount but pollutes more.
        /// </summary>
        private static void RegisterShip(ProtoRegistrator registrator, DynamicEntityProto.ID id, string name, int modulesCount)
        {
            ProtosDb protosDb = registrator.PrototypesDb;
            Quantity diesel = FuelPerJourneyBase + modulesCount * FuelPerJourneyPerModule;
            Quantity hydrogen = new Quantity((diesel.Value.ToFix32() / HydrogenDieselEnergyRatio.ToFix32()).ToIntCeiled());
            Quantity heavyOil = diesel.ScaledBy(HeavyOilDieselFuelRatio);
            ImmutableArray<CargoShipProto.FuelData> fuelOptions = ImmutableArray.Create(
                new CargoShipProto.FuelData(protosDb.GetOrThrow<ProductProto>(Ids.Products.Diesel), diesel, PollutionPercentDiesel),
                new CargoShipProto.FuelData(protosDb.GetOrThrow<ProductProto>(Ids.Products.Hydrogen), hydrogen, PollutionPercentHydrogen),
                new CargoShipProto.FuelData(protosDb.GetOrThrow<ProductProto>(Ids.Products.HeavyOil), heavyOil, PollutionPercentHeavyOil));

            protosDb.Add(new CargoShipProto(id,
                Proto.CreateStr(id, name, $"Cargo ship with {modulesCount} modules.", "name of cargo ship"),
                modulesCount, GetShipModules(registrator), fuelOptions));
            Log.Info($"[IndustrialExpansion] ShipsData: {name} prototype registered");
        }

        /// <summary>
        /// The dry dock's recipe yields the virtual cargo ship product, which CargoShipDryDockManager
        /// buffers and hands to the depot manager as a new ship.
        /// </summary>
        private static void RegisterCargoShipDryDock(ProtoRegistrator registrator)
        {
            ProtosDb protosDb = registrator.PrototypesDb;
            ProductProto cargoShip = protosDb.Add(new ProductProto(ModIds.Products.CargoShipsQueue,
                Proto.CreateStr(ModIds.Products.CargoShipsQueue, "Cargo ship", "A new cargo ship, handed to the cargo depots.", "virtual product"),
                ProductType.Virtual));

            char portChar = protosDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.FlatConveyor).LayoutChar;
            EntityLayout layout = registrator.LayoutParser.ParseLayoutOrThrow(new EntityLayoutParams(), LogisticsData.SetPortChar(portChar, dryDockLayout));
            CargoShipDryDockProto dryDock = protosDb.Add(new CargoShipDryDockProto(ModIds.Machines.CargoShipDryDock,
                Proto.CreateStr(ModIds.Machines.CargoShipDryDock, "Cargo ship dry dock", "Builds new cargo ships for the cargo depots.", "name of machine"),
                layout,
                registrator.DisableAllProtoCosts ? Electricity.Zero : 200.Kw(),
                ModCosts.CargoShipDryDock.MapToEntityCosts(registrator),
                new MachineProto.Gfx("Assets/Ships/CargoShipDryDock/CargoShipDryDock.prefab",
                    Option<string>.Some("Assets/Ships/CargoShipDryDock/CargoShipDryDock.png"))));

            RecipeProto recipe = protosDb.Add(new RecipeProto(ModIds.Recipes.CargoShipRecipe,
                Proto.CreateStr(ModIds.Recipes.CargoShipRecipe, "Build cargo ship"),
                600.Ticks(),
                ImmutableArray.Create(protosDb.GetOrThrow<ProductProto>(Ids.Products.Steel).WithQuantity(120),
                    protosDb.GetOrThrow<ProductProto>(Ids.Products.ConcreteSlab).WithQuantity(60)),
                ImmutableArray.Create(cargoShip.WithQuantity(1))));
            dryDock.AddRecipe(recipe);
            Log.Info("[IndustrialExpansion] ShipsData: Cargo ship dry dock prototype registered");
        }
    }
}
