using Mafi;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings.Cargo.Ships.Modules;
using Mafi.Core.Entities;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Research;

namespace IndustrialExpansion.Data
{
    internal partial class ShipsData : IModData
    {
        // Fuel per journey at base
        private static readonly Quantity FuelPerJourneyBase = 40.Quantity();
        /// <summary>
        /// Added once for each module on top of the base amount, so a ship with 3 modules needs 40
        /// + 3 × 25 = 115 fuel per journey.
        /// </summary>
        private static readonly Quantity FuelPerJourneyPerModule = 25.Quantity();

        // --- Pollution percent for different fuels ---
        private static readonly Percent PollutionPercentDiesel = 100.Percent(); // 100% pollution
        /// <summary>
        /// Zero means a hydrogen-fuelled journey adds no pollution, against the diesel baseline of
        /// 100%.
        /// </summary>
        private static readonly Percent PollutionPercentHydrogen = 0.Percent();

        // hydrogen provides x% more energy than diesel
        private static readonly Percent HydrogenDieselEnergyRatio = 120.Percent();

        /// <summary>
        /// Heavy oil is counted against diesel, so a journey needing 100 diesel takes 80 heavy oil
        /// under this ratio.
        /// </summary>
        private static readonly Percent HeavyOilDieselFuelRatio = 80.Percent(); // use 80% of it
        /// <summary>
        /// Diesel is the 100% baseline, so heavy oil pollutes 1.3 times as much for the same
        /// journey.
        /// </summary>
        private static readonly Percent PollutionPercentHeavyOil = 130.Percent(); // pollution = 130% of diesel

        /// <summary>
        /// Returns the vanilla fluid, loose and unit cargo ship modules.
        /// </summary>
        private static ImmutableArray<CargoShipModuleProto> GetShipModules(ProtoRegistrator registrator)
        {
            // GetOrThrow throws if a vanilla module is not registered yet, so this must run after
            // the base game's ships are registered.
            CargoShipModuleProto fluidModule = registrator.PrototypesDb.GetOrThrow<CargoShipModuleProto>(Mafi.Base.Ids.Ships.CargoShipFluidModule);
            CargoShipLooseModuleProto looseModule = registrator.PrototypesDb.GetOrThrow<CargoShipLooseModuleProto>(Mafi.Base.Ids.Ships.CargoShipLooseModule);
            CargoShipCountableModuleProto unitModule = registrator.PrototypesDb.GetOrThrow<CargoShipCountableModuleProto>(Mafi.Base.Ids.Ships.CargoShipUnitModule);
            // Get all related ship modules
            return ImmutableArray.Create<CargoShipModuleProto>(fluidModule, looseModule, unitModule);
        }
    }
}
