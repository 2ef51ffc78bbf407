// Stand-in for the game: the host start. It builds the prototypes db and the registrator, registers
// the base protos that the mod looks up, starts mods in load order, creates their global dependencies
// and entities, and steps the sim loop.
using System;
using System.Linq;
using System.Reflection;
using Mafi.Base;
using Mafi.Base.Prototypes.Buildings;
using Mafi.Base.Prototypes.Research;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Buildings.Cargo;
using Mafi.Core.Buildings.Cargo.Modules.Depot;
using Mafi.Core.Buildings.Cargo.Ships.Modules;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Maintenance;
using Mafi.Core.Mods;
using Mafi.Core.Population;
using Mafi.Core.Ports.Io;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Simulation;
using Mafi.Core.Vehicles;

namespace Mafi.Core.Game
{
    /// <summary>
    /// Builds the prototypes db and registrator, seeds the db with base protos, then lets each mod
    /// register its protos through StartMods. Types marked GlobalDependency and entities are built
    /// by reflection through their single public constructor. Each parameter is filled, in order,
    /// from its ProtoDep id, a fresh entity id, the entity's proto, a default value, or the first
    /// service in m_services of a fitting type. StartMods must therefore run before Resolve or
    /// CreateEntity can find mod services. Step runs only what has subscribed to the update event.
    /// </summary>
    public class GameHost
    {
        private readonly Lyst<object> m_services = new Lyst<object>();
        private int m_nextEntityId = 1;

        public GameHost(bool disableAllProtoCosts = false)
        {
            ProtosDb = new ProtosDb();
            Registrator = new ProtoRegistrator(ProtosDb, disableAllProtoCosts);
            SimLoopEvents = new SimLoopEvents();
            m_services.AddRange(new object[] { ProtosDb, SimLoopEvents, new VirtualBuffersMap(m_services), new CargoDepotManager(),
                new EntityContext(), new UnlockedProtosDb(), new UnusedServices() });
            registerBaseProtos();
        }

        public ProtosDb ProtosDb { get; }
        public ProtoRegistrator Registrator { get; }
        public SimLoopEvents SimLoopEvents { get; }

        /// <summary>Starts each mod in load order, then creates the global dependencies of their assemblies.</summary>
        public void StartMods(params Assembly[] modAssemblies)
        {
            foreach (Assembly assembly in modAssemblies)
            {
                Type startType = assembly.GetTypes().Single(type => typeof(IMod).IsAssignableFrom(type) && !type.IsAbstract);
                Log.Info($"Starting mod {startType.FullName}");
                ((IMod)Activator.CreateInstance(startType)).RegisterPrototypes(Registrator);
            }
            foreach (Type type in modAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(GlobalDependencyAttribute))))
            {
                m_services.Add(create(type, null));
            }
        }

        public T Resolve<T>() => m_services.OfType<T>().First();

        /// <summary>Creates the entity of the proto's EntityType with that type's constructor arguments.</summary>
        public IEntity CreateEntity(StaticEntityProto proto) => (IEntity)create(proto.EntityType, proto);

        /// <summary>Runs one sim step: every subscriber of the update event.</summary>
        public void Step() => SimLoopEvents.Update.Invoke();

        private object create(Type type, Proto proto)
        {
            ConstructorInfo constructor = type.GetConstructors().Single();
            return constructor.Invoke(constructor.GetParameters().Select(parameter => resolve(parameter, proto)).ToArray());
        }

        private object resolve(ParameterInfo parameter, Proto proto)
        {
            Type type = parameter.ParameterType;
            ProtoDepAttribute protoDep = parameter.GetCustomAttribute<ProtoDepAttribute>();
            if (protoDep != null)
            {
                return ProtosDb.GetOrThrow<Proto>(new Proto.ID(protoDep.Id));
            }
            if (type == typeof(EntityId))
            {
                return new EntityId(m_nextEntityId++);
            }
            if (type.IsInstanceOfType(proto))
            {
                return proto;
            }
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return m_services.FirstOrDefault(type.IsInstanceOfType)
                ?? throw new InvalidOperationException($"The host has no {type.Name} for {parameter.Member.DeclaringType?.Name}.");
        }

        private void registerBaseProtos()
        {
            ProtosDb db = ProtosDb;
            foreach ((Proto.ID id, char layoutChar) in new[] { (Ids.IoPortShapes.FlatConveyor, '#'), (Ids.IoPortShapes.LooseMaterialConveyor, '~'), (Ids.IoPortShapes.Pipe, '@') })
            {
                db.Add(new IoPortShapeProto(id, Proto.CreateStr(id, id.Value), layoutChar));
            }
            foreach (Proto.ID id in new[] { Ids.ToolbarCategories.Transports_Flat, Ids.ToolbarCategories.Transports_Loose, Ids.ToolbarCategories.Transports_Fluid, IdsCore.ToolbarCategories.Terraforming })
            {
                db.Add(new ToolbarEntryData(id, Proto.CreateStr(id, id.Value)));
            }
            foreach ((ProductProto.ID id, ProductType type) in new[] { (Ids.Products.ConcreteSlab, ProductType.Countable), (Ids.Products.Steel, ProductType.Countable),
                (Ids.Products.Diesel, ProductType.Fluid), (Ids.Products.Hydrogen, ProductType.Fluid), (Ids.Products.HeavyOil, ProductType.Fluid) })
            {
                db.Add(new ProductProto(id, Proto.CreateStr(id, id.Value), type));
            }
            addConveyorT3(Ids.Transports.FlatConveyorT3, Ids.IoPortShapes.FlatConveyor, Ids.ToolbarCategories.Transports_Flat, 4.Quantity(), 0.8);
            addConveyorT3(Ids.Transports.LooseMaterialConveyorT3, Ids.IoPortShapes.LooseMaterialConveyor, Ids.ToolbarCategories.Transports_Loose, 2.Quantity(), 0.9);

            EntityLayout wallLayout = Registrator.LayoutParser.ParseLayoutOrThrow(new EntityLayoutParams(), "|1|");
            foreach (StaticEntityProto.ID id in new[] { Ids.Buildings.RetainingWallStraight1, Ids.Buildings.RetainingWallStraight4 })
            {
                db.Add(new RetainingWallProto(id, Proto.CreateStr(id, id.Value), wallLayout, Costs.Buildings.RetainingWall2.MapToEntityCosts(Registrator),
                    new LayoutEntityProto.Gfx($"Assets/Base/{id}.prefab")));
            }
            foreach (ResearchNodeProto.ID id in new[] { Ids.Research.CustomSurfaces, Ids.Research.RocketAssemblyAndLaunch, Ids.Research.ConveyorBeltsT3,
                Ids.Research.Balancers, Ids.Research.RetainingWalls, Ids.Research.CargoDepotT4 })
            {
                Registrator.ResearchNodeProtoBuilder.Start(id.Value, id, ResearchCosts.Logistics, "").BuildAndAdd();
            }

            db.Add(new CargoShipModuleProto(Ids.Ships.CargoShipFluidModule, Proto.CreateStr(Ids.Ships.CargoShipFluidModule, "Fluid module"), ProductType.Fluid, 500.Quantity()));
            db.Add(new CargoShipLooseModuleProto(Ids.Ships.CargoShipLooseModule, Proto.CreateStr(Ids.Ships.CargoShipLooseModule, "Loose module"), 500.Quantity()));
            db.Add(new CargoShipCountableModuleProto(Ids.Ships.CargoShipUnitModule, Proto.CreateStr(Ids.Ships.CargoShipUnitModule, "Unit module"), 500.Quantity()));
            db.Add(new CargoDepotProto(Ids.Buildings.CargoDepotT4, Proto.CreateStr(Ids.Buildings.CargoDepotT4, "Cargo depot IV"),
                Registrator.LayoutParser.ParseLayoutOrThrow(new EntityLayoutParams(), "|2||2||2|", "|2||2||2|"), EntityCosts.None, 8,
                new LayoutEntityProto.Gfx("Assets/Base/CargoDepotT4.prefab")));
        }

        private void addConveyorT3(StaticEntityProto.ID id, Proto.ID portShape, Proto.ID category, Quantity capacity, double spacing)
        {
            var gfx = new TransportProto.Gfx("lods", true, $"Assets/Base/{id}.mat", 1.5f, true, "Assets/Base/Build.prefab", "Assets/Base/Flow.prefab",
                "Assets/Base/Connector.prefab", "Assets/Base/Pillar.prefab", 0.25f, new TransportProto.Gfx.TransportInstancedRenderingData(), 0.4f, 1f,
                true, Option<string>.Some($"Assets/Base/{id}.png"), true, 2, Registrator.GetCategoriesProtos(new[] { category }));
            ProtosDb.Add(new TransportProto(id, Proto.CreateStr(id, id.Value), 0.25.Tiles(), capacity, spacing.Tiles(), RelTile1f.FromTilesPerSecond(2),
                0.5.Tiles(), true, true, Option<Proto>.None, 4, ProtosDb.GetOrThrow<IoPortShapeProto>(portShape), Costs.Transports.ConveyorT3ElectricityPer100,
                30.Percent(), true, true, EntityCosts.None, 2.Ticks(), gfx));
        }

        /// <summary>The game's services that the mod's entities take but the stand-in never calls.</summary>
        private class UnusedServices : IUnityConsumerFactory, IVehicleBuffersRegistry, IEntityMaintenanceProvidersFactory, IAnimationStateFactory
        {
        }
    }
}
