/*
 * Connects a dry-dock machine to the cargo depot. A global manager owns an unbounded buffer for
 * the virtual cargo-ship product and, through GetBuffer, answers virtual-buffer lookups for that
 * product alone. The dry dock is an ordinary machine that opts into virtual limited buffers, and
 * its proto tells the entity factory to build CargoShipDryDock. On every simulation update the
 * manager empties its buffer and reports the drained count to CargoDepotManager twice: once as
 * found ships and once as repaired ships. Both classes save and load in two steps: a static
 * Serialize or Deserialize starts the object, then a cached delegate runs the data step later.
 */
using Mafi;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules;
using Mafi.Core.Buildings.Cargo.Modules.Depot;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Machines;
using Mafi.Core.Maintenance;
using Mafi.Core.Population;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Core.Simulation;
using Mafi.Core.Vehicles;
using Mafi.Serialization;
using System;
using System.Collections.Generic;
using Mafi.Core.Game;

namespace IndustrialExpansion.Helper.CargoShipDryDock {
    /// <summary>
    /// Marked as a global dependency, so the container builds it from the constructor arguments
    /// below; no shown code creates it directly.
    /// </summary>
    [GlobalDependency(RegistrationMode.AsEverything)]
    public class CargoShipDryDockManager: IVirtualBufferProvider {
        
        private readonly CargoDepotManager m_depotManager;
        private readonly ISimLoopEvents m_simLoopEvents;
        private readonly ProductProto m_cargoShip;
        /// <summary>
        /// Holds only m_cargoShip and is drained on each update, so between updates it counts the
        /// ships delivered since the last drain.
        /// </summary>
        private readonly ProductBuffer m_cargoShipBuffer;
        
        public CargoShipDryDockManager(
                CargoDepotManager depotManager,
                ISimLoopEvents simLoopEvents,
                [ProtoDep("Product_Virtual_CargoShip")] ProductProto cargoShip)
        {
            m_depotManager = depotManager;
            m_simLoopEvents = simLoopEvents;
            m_cargoShip = cargoShip;
            // Capacity is Quantity.MaxValue, so the buffer does not cap how many ships can arrive
            // before the next update drains it.
            m_cargoShipBuffer = new ProductBuffer(Quantity.MaxValue, m_cargoShip);
            // Must stay in step with the product check in GetBuffer, since both describe the one
            // product this provider serves.
            ProvidedProducts = ImmutableArray.Create<ProductProto>(m_cargoShip);
            // Subscribes checkForNewShips to the simulation update event, so draining begins as
            // soon as the manager is constructed.
            simLoopEvents.Update.Add<CargoShipDryDockManager>(this, checkForNewShips);
        }

        public ImmutableArray<ProductProto> ProvidedProducts { get; private set; }

        /// <summary>
        /// Removes everything in the buffer at once and passes the same count to both depot
        /// reports. Example: if three ships arrived since the last update, RemoveAsMuchAs(3)
        /// returns 3, both calls receive 3 and the buffer is empty again. An empty buffer skips
        /// both calls.
        /// </summary>
        private void checkForNewShips() {
            if (m_cargoShipBuffer.IsNotEmpty) {
                Quantity cargoShipCount = m_cargoShipBuffer.RemoveAsMuchAs(m_cargoShipBuffer.Quantity);
                this.m_depotManager.ReportNewCargoShipFound(cargoShipCount.Value);
                this.m_depotManager.ReportNewCargoShipRepaired(cargoShipCount.Value);
            }
        }

        /// <summary>
        /// Starts the object in the writer and, when the writer says to go on, queues SerializeData
        /// to run later through the cached delegate instead of writing the fields inline.
        /// </summary>
        public static void Serialize(CargoShipDryDockManager value, BlobWriter writer) {
            if (writer.TryStartClassSerialization(value))  {
                writer.EnqueueDataSerialization(value, CargoShipDryDockManager.s_serializeDataDelayedAction);
            }
        }

        /// <summary>
        /// The order of fields here is the stored format; DeserializeData must read the same five
        /// items in the same order, or every later read shifts.
        /// </summary>
        protected virtual void SerializeData(BlobWriter writer) {
            writer.WriteGeneric<ProductProto>(this.m_cargoShip);
            ProductBuffer.Serialize(this.m_cargoShipBuffer, writer);
            ImmutableArray<ProductProto>.Serialize(this.ProvidedProducts, writer);
            CargoDepotManager.Serialize(this.m_depotManager, writer);
            writer.WriteGeneric<ISimLoopEvents>(this.m_simLoopEvents);
        }

        public static CargoShipDryDockManager Deserialize(BlobReader reader) {
            if (reader.TryStartClassDeserialization<CargoShipDryDockManager>(out CargoShipDryDockManager result, null, null, false))
                reader.EnqueueDataDeserialization(result, CargoShipDryDockManager.s_deserializeDataDelayedAction, null);
    
            return result;
        }
        
        /// <summary>
        /// Mirrors SerializeData item by item; SetField is used because the target fields are
        /// readonly and cannot be assigned after construction.
        /// </summary>
        protected virtual void DeserializeData(BlobReader reader) {
            reader.SetField<CargoShipDryDockManager>(this, "m_cargoShip", reader.ReadGenericAs<ProductProto>());
            reader.SetField<CargoShipDryDockManager>(this, "m_cargoShipBuffer", ProductBuffer.Deserialize(reader));
            this.ProvidedProducts = ImmutableArray<ProductProto>.Deserialize(reader);
            reader.SetField<CargoShipDryDockManager>(this, "m_depotManager", CargoDepotManager.Deserialize(reader));
            reader.SetField<CargoShipDryDockManager>(this, "m_simLoopEvents", reader.ReadGenericAs<ISimLoopEvents>());
        }

        /// <summary>
        /// Both delegates are created once for the type and shared by every instance, so queuing a
        /// data step does not build a new closure.
        /// </summary>
        private static readonly Action<object, BlobWriter> s_serializeDataDelayedAction = (obj, writer) => ((CargoShipDryDockManager)obj).SerializeData(writer);
        private static readonly Action<object, BlobReader> s_deserializeDataDelayedAction = (obj, reader) => ((CargoShipDryDockManager)obj).DeserializeData(reader);

        /// <summary>
        /// Returns the manager's buffer only when asked for the cargo-ship product; the entity
        /// argument is ignored, and any other product yields None.
        /// </summary>
        public Option<IProductBuffer> GetBuffer(ProductProto product, Option<IEntity> entity) {
            if (product == this.m_cargoShip) {
                return this.m_cargoShipBuffer;
            }
            return Option<IProductBuffer>.None;
        }
    }
    
    /// <summary>
    /// Acts as a plain Machine except that it reports using virtual limited buffers; the virtual
    /// buffer map it receives is passed on to the base constructor.
    /// </summary>
    public class CargoShipDryDock : Machine {
        protected override bool UsesVirtualLimitedBuffers {
            get {
              return true;
            }
        }
        
        public CargoShipDryDock(
          EntityId id,
          CargoShipDryDockProto proto,
          TileTransform transform,
          EntityContext context,
          VirtualBuffersMap virtualBuffersMap,
          IUnityConsumerFactory unityConsumerFactory,
          UnlockedProtosDb unlockedProtosDb,
          IVehicleBuffersRegistry vehicleBuffersRegistry,
          IEntityMaintenanceProvidersFactory maintenanceProvidersFactory,
          IAnimationStateFactory animationStateFactory) 
          : base(id, proto, transform, context, virtualBuffersMap, unlockedProtosDb, vehicleBuffersRegistry, maintenanceProvidersFactory, animationStateFactory) { }

        /// <summary>
        /// Follows the same start-then-queue pattern as the manager; the queued data step is
        /// Machine's own SerializeData, since this type adds no fields.
        /// </summary>
        public static void Serialize(CargoShipDryDock value, BlobWriter writer) {
            if (writer.TryStartClassSerialization<CargoShipDryDock>(value))  {
                writer.EnqueueDataSerialization(value, CargoShipDryDock.s_serializeDataDelayedAction);
            }
        }

        /// <summary>
        /// Returns the started object at once; its data is filled in later, when the reader runs
        /// the queued delegate.
        /// </summary>
        public static CargoShipDryDock Deserialize(BlobReader reader) {
            if (reader.TryStartClassDeserialization<CargoShipDryDock>(out CargoShipDryDock result, null, null, false))
                reader.EnqueueDataDeserialization(result, CargoShipDryDock.s_deserializeDataDelayedAction, null);
            return result;
        }

        private static readonly Action<object, BlobWriter> s_serializeDataDelayedAction = (obj, writer) => ((CargoShipDryDock) obj).SerializeData(writer);
        private static readonly Action<object, BlobReader> s_deserializeDataDelayedAction = (obj, reader) => ((CargoShipDryDock) obj).DeserializeData(reader);
    }

    public class CargoShipDryDockProto : MachineProto {
        /// <summary>
        /// Tells the entity factory to build a CargoShipDryDock for this proto.
        /// </summary>
        public override Type EntityType {
            get {
                return typeof(CargoShipDryDock);
            }
        }
        
        /// <summary>
        /// Fixes the remaining MachineProto arguments the same way for every dry dock, including
        /// zero computing and an empty animation list; tags default to null.
        /// </summary>
        public CargoShipDryDockProto(
          MachineProto.ID id,
          Proto.Str strings,
          EntityLayout layout,
          Electricity electricityConsumed,
          EntityCosts costs,
          MachineProto.Gfx graphics,
          IEnumerable<Tag> tags = null) 
          : base(id, strings, layout, costs, electricityConsumed, Computing.Zero, 10, true, ImmutableArray<AnimationParams>.Empty, graphics, null, false, true, 2.Upoints(), tags) { }
    }
}
