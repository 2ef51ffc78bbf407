// Stand-in for the game: cargo depots and ships, the depot manager, the sim loop and contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Buildings.Cargo.Ships.Modules;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Serialization;

namespace Mafi.Core.Buildings.Cargo
{
    public class CargoDepotProto : LayoutEntityProto
    {
        public new record ID(string Value) : StaticEntityProto.ID(Value);

        public CargoDepotProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, int modulesCount, Gfx graphics)
            : base(id, strings, layout, costs, graphics)
        {
            ModulesCount = modulesCount;
        }

        /// <summary>How many cargo modules the depot has slots for.</summary>
        public int ModulesCount { get; }
    }
}

namespace Mafi.Core.Buildings.Cargo.Ships.Modules
{
    public class CargoShipModuleProto : Proto
    {
        public CargoShipModuleProto(ID id, Str strings, ProductType productType, Quantity capacity) : base(id, strings)
        {
            ProductType = productType;
            Capacity = capacity;
        }

        public ProductType ProductType { get; }
        public Quantity Capacity { get; }
    }

    public class CargoShipLooseModuleProto : CargoShipModuleProto
    {
        public CargoShipLooseModuleProto(ID id, Str strings, Quantity capacity) : base(id, strings, ProductType.Loose, capacity) { }
    }

    public class CargoShipCountableModuleProto : CargoShipModuleProto
    {
        public CargoShipCountableModuleProto(ID id, Str strings, Quantity capacity) : base(id, strings, ProductType.Countable, capacity) { }
    }
}

namespace Mafi.Core.Buildings.Cargo.Ships
{
    public class CargoShipProto : DynamicEntityProto
    {
        /// <summary>One way to fuel a journey: the fuel, how much a journey takes, and its pollution against diesel.</summary>
        public record FuelData(ProductProto Fuel, Quantity FuelPerJourney, Percent PollutionPercent);

        public CargoShipProto(ID id, Str strings, int modulesCount, ImmutableArray<CargoShipModuleProto> availableModules, ImmutableArray<FuelData> fuelOptions)
            : base(id, strings)
        {
            ModulesCount = modulesCount;
            AvailableModules = availableModules;
            FuelOptions = fuelOptions;
        }

        public int ModulesCount { get; }
        public ImmutableArray<CargoShipModuleProto> AvailableModules { get; }
        public ImmutableArray<FuelData> FuelOptions { get; }
    }
}

namespace Mafi.Core.Buildings.Cargo.Modules.Depot
{
    /// <summary>Counts the cargo ships that were found, and which of them are repaired and usable.</summary>
    public class CargoDepotManager
    {
        public int ShipsToRepair { get; private set; }
        public int UsableShips { get; private set; }

        public void ReportNewCargoShipFound(int count) => ShipsToRepair += count;

        public void ReportNewCargoShipRepaired(int count)
        {
            ShipsToRepair -= count;
            UsableShips += count;
        }

        public static void Serialize(CargoDepotManager value, BlobWriter writer)
        {
            if (writer.TryStartClassSerialization(value))
            {
                writer.EnqueueDataSerialization(value, (obj, w) =>
                {
                    w.WriteInt(((CargoDepotManager)obj).ShipsToRepair);
                    w.WriteInt(((CargoDepotManager)obj).UsableShips);
                });
            }
        }

        public static CargoDepotManager Deserialize(BlobReader reader)
        {
            if (reader.TryStartClassDeserialization(out CargoDepotManager result))
            {
                reader.EnqueueDataDeserialization(result, (obj, r) =>
                {
                    ((CargoDepotManager)obj).ShipsToRepair = r.ReadInt();
                    ((CargoDepotManager)obj).UsableShips = r.ReadInt();
                }, null);
            }
            return result;
        }
    }
}

namespace Mafi.Core.Simulation
{
    public interface ISimLoopEvents
    {
        SimLoopEvent Update { get; }
    }

    /// <summary>Actions subscribed with their owner; a save keeps each owner and the name of its method.</summary>
    public class SimLoopEvent
    {
        private readonly Lyst<(object Owner, Action Action)> m_subscribers = new Lyst<(object, Action)>();

        public void Add<T>(T owner, Action action) where T : class => m_subscribers.Add((owner, action));

        public void Invoke() => m_subscribers.ToList().ForEach(subscriber => subscriber.Action());

        internal void Write(BlobWriter writer)
        {
            writer.WriteInt(m_subscribers.Count);
            foreach ((object owner, Action action) in m_subscribers)
            {
                writer.WriteGeneric(owner);
                writer.WriteString(action.Method.Name);
            }
        }

        internal void Read(BlobReader reader)
        {
            for (int count = reader.ReadInt(); count > 0; count--)
            {
                object owner = reader.ReadGenericAs<object>();
                MethodInfo method = owner.GetType().GetMethod(reader.ReadString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                m_subscribers.Add((owner, (Action)Delegate.CreateDelegate(typeof(Action), owner, method)));
            }
        }
    }

    public class SimLoopEvents : ISimLoopEvents
    {
        public SimLoopEvent Update { get; private set; } = new SimLoopEvent();

        public static void Serialize(SimLoopEvents value, BlobWriter writer)
        {
            if (writer.TryStartClassSerialization(value))
            {
                writer.EnqueueDataSerialization(value, (obj, w) => ((SimLoopEvents)obj).Update.Write(w));
            }
        }

        public static SimLoopEvents Deserialize(BlobReader reader)
        {
            if (reader.TryStartClassDeserialization(out SimLoopEvents result))
            {
                result.Update = new SimLoopEvent();
                reader.EnqueueDataDeserialization(result, (obj, r) => ((SimLoopEvents)obj).Update.Read(r), null);
            }
            return result;
        }
    }
}

namespace Mafi.Core.World.Contracts
{
    /// <summary>A trade: the player buys QuantityToBuy of one product and pays QuantityToPayWith of another.</summary>
    public class ContractProto : Proto
    {
        public ContractProto(ID id, Str strings, ProductProto productToBuy, Quantity quantityToBuy, ProductProto productToPayWith, Quantity quantityToPayWith)
            : base(id, strings)
        {
            ProductToBuy = productToBuy;
            QuantityToBuy = quantityToBuy;
            ProductToPayWith = productToPayWith;
            QuantityToPayWith = quantityToPayWith;
        }

        public ProductProto ProductToBuy { get; }
        public Quantity QuantityToBuy { get; }
        public ProductProto ProductToPayWith { get; }
        public Quantity QuantityToPayWith { get; }
    }

    public class ContractsManager
    {
        private readonly Dictionary<ProductType, Quantity> m_modulesCapacities = new Dictionary<ProductType, Quantity>();
        private readonly Dictionary<ContractProto, Lyst<ContractEstimateData>> m_contractsEstimatesCache = new Dictionary<ContractProto, Lyst<ContractEstimateData>>();

        public ContractsManager(ProtosDb protosDb)
        {
            foreach (CargoShipModuleProto module in protosDb.All.OfType<CargoShipModuleProto>())
            {
                m_modulesCapacities[module.ProductType] = module.Capacity;
            }
        }

        public Quantity GetToBuy(ContractProto contract) => contract.QuantityToBuy;

        /// <summary>Counts the whole trades that fit both capacities.</summary>
        public void GetContractStatsForCapacities(ContractProto contract, Quantity importCapacity, Quantity exportCapacity,
            out Quantity maxToExport, out Quantity maxToImport)
        {
            int trades = Math.Min(importCapacity.Value / GetToBuy(contract).Value, exportCapacity.Value / contract.QuantityToPayWith.Value);
            maxToImport = trades * GetToBuy(contract);
            maxToExport = trades * contract.QuantityToPayWith;
        }

        /// <summary>Takes a cached estimate, or gives half the modules to import and half to export and caches that.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTradeEstimateForShipSize(ContractProto contract, int modulesCount, out Quantity maxToImport, out Quantity maxToExport)
        {
            if (!m_contractsEstimatesCache.TryGetValue(contract, out Lyst<ContractEstimateData> estimates))
            {
                m_contractsEstimatesCache.Add(contract, estimates = new Lyst<ContractEstimateData>());
            }
            ContractEstimateData cached = estimates.FirstOrDefault(estimate => estimate.ModulesCount == modulesCount);
            if (cached == null)
            {
                int importModules = modulesCount / 2;
                GetContractStatsForCapacities(contract, importModules * m_modulesCapacities[contract.ProductToBuy.Type],
                    (modulesCount - importModules) * m_modulesCapacities[contract.ProductToPayWith.Type], out Quantity toExport, out Quantity toImport);
                estimates.Add(cached = new ContractEstimateData(modulesCount, toImport, toExport));
            }
            maxToImport = cached.MaxToImport;
            maxToExport = cached.MaxToExport;
        }

        private class ContractEstimateData
        {
            public readonly int ModulesCount;
            public readonly Quantity MaxToImport;
            public readonly Quantity MaxToExport;

            public ContractEstimateData(int modulesCount, Quantity maxToImport, Quantity maxToExport)
            {
                ModulesCount = modulesCount;
                MaxToImport = maxToImport;
                MaxToExport = maxToExport;
            }
        }
    }
}
