/*
 * Tests the mod's cargo ship dry dock and its manager against a started test host. Each test gets
 * a fresh host from the field initializer. It then resolves the manager and the cargo ship queue
 * product, and builds ships by completing the dry dock's first recipe. The save tests push a value
 * through BlobWriter and BlobReader, whose queued field data runs only in Finish, so the read
 * object is complete only after reader.Finish.
 */
using System.IO;
using IndustrialExpansion.Helper.CargoShipDryDock;
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Cargo.Modules.Depot;
using Mafi.Core.Entities;
using Mafi.Core.Game;
using Mafi.Core.Products;
using Mafi.Core.Simulation;
using Mafi.Serialization;
using Xunit;

namespace IndustrialExpansion.Tests
{
    public class DryDockTests
    {
        private readonly GameHost m_host = TestHost.Start();
        private readonly CargoShipDryDockManager m_manager;
        private readonly ProductProto m_cargoShip;

        public DryDockTests()
        {
            m_manager = m_host.Resolve<CargoShipDryDockManager>();
            m_cargoShip = m_host.ProtosDb.GetOrThrow<ProductProto>(ModIds.Products.CargoShipsQueue);
        }

        /// <summary>
        /// Creates a new dry dock entity and completes its first recipe count times; a count of
        /// zero leaves a dock that has built nothing.
        /// </summary>
        private CargoShipDryDock BuildShips(int count)
        {
            var proto = m_host.ProtosDb.GetOrThrow<CargoShipDryDockProto>(ModIds.Machines.CargoShipDryDock);
            var dryDock = (CargoShipDryDock)m_host.CreateEntity(proto);
            for (int i = 0; i < count; i++)
            {
                dryDock.CompleteRecipe(proto.Recipes[0]);
            }
            return dryDock;
        }

        private T SaveAndLoad<T>(T value) where T : class
        {
            using var stream = new MemoryStream();
            var writer = new BlobWriter(stream);
            writer.WriteGeneric(value);
            // Finish has to run before the stream is rewound: it writes the queued field data and
            // flushes, and without it the reader would run out of bytes.
            writer.Finish();
            stream.Position = 0;
            var reader = new BlobReader(stream, m_host.ProtosDb);
            T loaded = reader.ReadGenericAs<T>();
            reader.Finish();
            return loaded;
        }

        [Fact]
        public void A_built_ship_is_buffered_then_becomes_a_usable_ship_on_the_next_sim_step()
        {
            var depotManager = m_host.Resolve<CargoDepotManager>();
            BuildShips(1);
            IProductBuffer buffer = m_manager.GetBuffer(m_cargoShip, Option<IEntity>.None).Value;

            Assert.Equal(1, buffer.Quantity.Value);
            m_host.Step();
            // The step moves the one buffered ship to the depot manager as usable, with none
            // needing repair, and empties the buffer.
            Assert.Equal((1, 0), (depotManager.UsableShips, depotManager.ShipsToRepair));
            Assert.Equal(0, buffer.Quantity.Value);
        }

        [Fact]
        public void The_manager_has_no_buffer_for_other_products()
        {
            Assert.False(m_manager.GetBuffer(m_host.ProtosDb.GetOrThrow<ProductProto>(Ids.Products.Steel), Option<IEntity>.None).HasValue);
        }

        [Fact]
        public void A_loaded_manager_keeps_its_queued_ships_and_reports_them_on_the_loaded_sim_loop()
        {
            BuildShips(2);

            CargoShipDryDockManager loaded = SaveAndLoad(m_manager);

            Assert.Equal(m_manager.ProvidedProducts, loaded.ProvidedProducts);
            Assert.Equal(2, loaded.GetBuffer(m_cargoShip, Option<IEntity>.None).Value.Quantity.Value);
            // The loaded manager has its own depot manager, so updating the loaded sim loop counts
            // two usable ships there while the host's depot manager stays at zero.
            var loadedDepotManager = (CargoDepotManager)TestHost.GetField(loaded, "m_depotManager");
            ((ISimLoopEvents)TestHost.GetField(loaded, "m_simLoopEvents")).Update.Invoke();
            Assert.Equal(2, loadedDepotManager.UsableShips);
            Assert.Equal(0, m_host.Resolve<CargoDepotManager>().UsableShips);
        }

        [Fact]
        public void A_loaded_dry_dock_comes_back_with_its_proto()
        {
            CargoShipDryDock dryDock = BuildShips(0);

            var loaded = SaveAndLoad<object>(dryDock);

            // Protos are written by id and looked up again in the host's ProtosDb, so the loaded
            // dock refers to the very same proto instance.
            Assert.Same(dryDock.Proto, Assert.IsType<CargoShipDryDock>(loaded).Proto);
        }
    }
}
