/*
 * Checks the mod's tier V and VI cargo depots and ships, and its changes to contract trading: the
 * ship sizes offered in the contracts tab, and the import and export estimate for a ship size. The
 * estimate tests build one fixed contract of 10 steel against 20 diesel and compare the
 * ContractsManager's answer with capacities worked out by hand. For 10 modules the mod splits the
 * capacity itself and caches the result; for 4 modules the game's own estimate stands.
 */
using System.Collections;
using System.Linq;
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Ships;
using Mafi.Core.Economy;
using Mafi.Core.Game;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.World.Contracts;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Trading;
using Mafi.Unity.UiToolkit.Library;
using Xunit;

namespace IndustrialExpansion.Tests
{
    public class ShipsContractsTests
    {
        [Fact]
        public void Depots_V_and_VI_follow_depot_IV_and_ships_V_and_VI_carry_three_fuel_options()
        {
            var db = TestHost.Start().ProtosDb;
            var depotT4 = db.GetOrThrow<CargoDepotProto>(Ids.Buildings.CargoDepotT4);
            var depotT5 = db.GetOrThrow<CargoDepotProto>(ModIds.Buildings.CargoDepotT5);
            var depotT6 = db.GetOrThrow<CargoDepotProto>(ModIds.Buildings.CargoDepotT6);

            Assert.Same(depotT5, depotT4.NextTier.Value);
            Assert.Same(depotT6, depotT5.NextTier.Value);
            Assert.Equal((10, 12), (depotT5.ModulesCount, depotT6.ModulesCount));
            // Tier VI reuses depot IV's layout and graphics objects outright, while tier V is
            // checked only for its place in the chain and its module count.
            Assert.Same(depotT4.Layout, depotT6.Layout);
            Assert.Same(depotT4.Graphics, depotT6.Graphics);

            foreach (var (id, modules, diesel, hydrogen, heavyOil) in new[] { (ModIds.Ships.CargoShipT5, 10, 290, 242, 232), (ModIds.Ships.CargoShipT6, 12, 340, 284, 272) })
            {
                var ship = db.GetOrThrow<CargoShipProto>(id);
                Assert.Equal(modules, ship.ModulesCount);
                Assert.Equal(new[] { Ids.Ships.CargoShipFluidModule, Ids.Ships.CargoShipLooseModule, Ids.Ships.CargoShipUnitModule },
                    ship.AvailableModules.Select(module => module.Id));
                Assert.Equal(new[] { (Ids.Products.Diesel.Value, diesel, 100), (Ids.Products.Hydrogen.Value, hydrogen, 0), (Ids.Products.HeavyOil.Value, heavyOil, 130) },
                    ship.FuelOptions.Select(f => (f.Fuel.Id.Value, f.FuelPerJourney.Value, (int)System.Math.Round(f.PollutionPercent.Fraction * 100))));
            }
        }

        [Theory]
        [InlineData(12, 12)]
        [InlineData(5, 4)]
        public void Contracts_tab_offers_2_to_12_modules_and_keeps_only_a_valid_stored_size(int storedSize, int expectedSize)
        {
            TestHost.Start();
            // The ContractsManager argument is null; building the tab is enough to fill the size
            // dropdown and apply the stored size.
            var tab = new ContractsTab(new UiContext { LastContractsShipSize = storedSize }, null, new SourceProductsAnalyzer(),
                new Mafi.Unity.Ui.MessagesWindow.Controller(), new Mafi.Unity.Ui.World.WorldMapWindow.Controller());
            var otherDropdown = new Dropdown<int>();
            otherDropdown.SetOptions(new[] { 1, 2, 3 });

            Assert.Equal(new[] { 2, 4, 6, 8, 10, 12 }, tab.ShipSizeDropdown.Options);
            // A stored 12 is one of the options and is kept, while a stored 5 is not and gives 4.
            Assert.Equal(expectedSize, tab.ShipSize);
            // A separate dropdown keeps its own options 1, 2 and 3, so only the contracts tab's
            // size list is changed.
            Assert.Equal(new[] { 1, 2, 3 }, otherDropdown.Options);
        }

        private static ContractProto BuyTenSteelForTwentyDiesel(GameHost host) => new ContractProto(new Proto.ID("SteelForDiesel"),
            Proto.CreateStr(new Proto.ID("SteelForDiesel"), "Steel for diesel"), host.ProtosDb.GetOrThrow<ProductProto>(Ids.Products.Steel), 10.Quantity(),
            host.ProtosDb.GetOrThrow<ProductProto>(Ids.Products.Diesel), 20.Quantity());

        [Fact]
        public void Estimate_for_10_modules_uses_the_mods_split_and_is_cached()
        {
            var host = TestHost.Start();
            var manager = new ContractsManager(host.ProtosDb);
            var contract = BuyTenSteelForTwentyDiesel(host);

            manager.GetTradeEstimateForShipSize(contract, 10, out Quantity maxToImport, out Quantity maxToExport);

            // 1000 per module after scaling: 3 import and 7 export modules.
            manager.GetContractStatsForCapacities(contract, 3000.Quantity(), 7000.Quantity(), out Quantity expectedExport, out Quantity expectedImport);
            Assert.Equal((expectedImport, expectedExport), (maxToImport, maxToExport));
            // An import capacity of 3000 at 10 per trade allows 300 trades, and an export capacity
            // of 7000 at 20 per trade allows 350. The lower count wins, so 300 trades give 3000
            // imported and 6000 exported.
            Assert.Equal((3000, 6000), (maxToImport.Value, maxToExport.Value));
            // The cache keeps a list per contract; a single entry after one query shows the
            // estimate was stored once, with its module count and both quantities.
            var cached = Assert.Single((IList)((IDictionary)TestHost.GetField(manager, "m_contractsEstimatesCache"))[contract]);
            Assert.Equal((10, maxToImport, maxToExport),
                ((int)TestHost.GetField(cached, "ModulesCount"), (Quantity)TestHost.GetField(cached, "MaxToImport"), (Quantity)TestHost.GetField(cached, "MaxToExport")));
        }

        [Fact]
        public void Estimate_for_4_modules_is_left_to_the_games_own_estimate()
        {
            var host = TestHost.Start();
            var manager = new ContractsManager(host.ProtosDb);

            // Half and half at 500 per module: 1000 import and 1000 export capacity fit 50 trades.
            manager.GetTradeEstimateForShipSize(BuyTenSteelForTwentyDiesel(host), 4, out Quantity maxToImport, out Quantity maxToExport);

            // Export is the limit here: 1000 at 20 per trade allows 50 trades against 100 on the
            // import side, so 50 times 10 gives 500 imported and 50 times 20 gives 1000 exported.
            Assert.Equal((500, 1000), (maxToImport.Value, maxToExport.Value));
        }
    }
}
