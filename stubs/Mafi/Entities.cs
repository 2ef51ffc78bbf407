// Stand-in for the game: entities, ports, product buffers, and the lift, sorter, transport and machine
// that the mod's patches and dry dock run on.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Animations;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Recipes;
using Mafi.Core.Maintenance;
using Mafi.Core.Ports.Io;
using Mafi.Core.Population;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Vehicles;
using Mafi.Serialization;

namespace Mafi.Core.Entities
{
    public readonly record struct EntityId(int Value);

    public interface IEntity
    {
        EntityId Id { get; }
    }

    public abstract class Entity : IEntity
    {
        protected Entity(EntityId id) { Id = id; }

        public EntityId Id { get; protected set; }

        /// <summary>Runs when one of the entity's ports is connected or disconnected.</summary>
        protected internal virtual void OnPortsChanged() { }

        /// <summary>Takes products sent to it through a port and returns what it did not take.</summary>
        protected internal virtual Quantity ReceiveAsMuchAs(ProductQuantity pq) => pq.Quantity;
    }

    public class EntityContext
    {
    }
}

namespace Mafi.Core.Entities.Animations
{
    public readonly record struct AnimationParams;

    public interface IAnimationStateFactory
    {
    }
}

namespace Mafi.Core.Maintenance
{
    public interface IEntityMaintenanceProvidersFactory
    {
    }
}

namespace Mafi.Core.Vehicles
{
    public interface IVehicleBuffersRegistry
    {
    }
}

namespace Mafi.Core.Population
{
    public readonly record struct Upoints(int Value);

    public interface IUnityConsumerFactory
    {
    }

    public static class UpointsExtensions
    {
        public static Upoints Upoints(this int value) => new Upoints(value);
    }
}

namespace Mafi.Core.Ports.Io
{
    public class IoPortShapeProto : Proto
    {
        public IoPortShapeProto(ID id, Str strings, char layoutChar) : base(id, strings) { LayoutChar = layoutChar; }

        /// <summary>The character that stands for a port of this shape in layout rows.</summary>
        public char LayoutChar { get; }
    }

    public class IoPortData
    {
        private IoPortData m_connectedPort;
        private PartialQuantity m_maxThroughputPerTick;

        public IoPortData(Entity owner) { Owner = owner; }

        public Entity Owner { get; }
        public bool IsConnected => m_connectedPort != null;
        public Option<IEntity> ConnectedTo => IsConnected ? m_connectedPort.Owner : Option<IEntity>.None;

        public PartialQuantity GetMaxThroughputPerTick() => m_maxThroughputPerTick;

        /// <summary>Connects both ports with the throughput of the transport between them.</summary>
        public void ConnectTo(IoPortData other, PartialQuantity maxThroughputPerTick)
        {
            m_connectedPort = other;
            other.m_connectedPort = this;
            m_maxThroughputPerTick = other.m_maxThroughputPerTick = maxThroughputPerTick;
            Owner.OnPortsChanged();
            other.Owner.OnPortsChanged();
        }

        public void Disconnect()
        {
            IoPortData other = m_connectedPort;
            m_connectedPort = other.m_connectedPort = null;
            Owner.OnPortsChanged();
            other.Owner.OnPortsChanged();
        }

        /// <summary>Hands the products to the connected entity and returns what it did not take.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Quantity SendAsMuchAs(ProductQuantity pq) => IsConnected ? m_connectedPort.Owner.ReceiveAsMuchAs(pq) : pq.Quantity;
    }
}

namespace Mafi.Core.Products
{
    public enum ProductType
    {
        Countable,
        Loose,
        Fluid,
        Virtual,
    }

    public class ProductProto : Proto
    {
        public new record ID(string Value) : Proto.ID(Value);

        public ProductProto(ID id, Str strings, ProductType type) : base(id, strings) { Type = type; }

        public ProductType Type { get; }

        public ProductQuantity WithQuantity(int quantity) => new ProductQuantity(this, new Quantity(quantity));
    }

    public interface IProductBuffer
    {
        Quantity Quantity { get; }
        /// <summary>Stores what fits and returns the rest.</summary>
        Quantity StoreAsMuchAs(Quantity quantity);
    }

    public class ProductBuffer : IProductBuffer
    {
        private Quantity m_capacity;

        public ProductBuffer(Quantity capacity, ProductProto product)
        {
            m_capacity = capacity;
            Product = product;
        }

        public ProductProto Product { get; private set; }
        public Quantity Quantity { get; private set; }
        public bool IsNotEmpty => Quantity.IsPositive;

        public Quantity StoreAsMuchAs(Quantity quantity)
        {
            Quantity stored = quantity.Min(m_capacity - Quantity);
            Quantity += stored;
            return quantity - stored;
        }

        public Quantity RemoveAsMuchAs(Quantity quantity)
        {
            Quantity removed = quantity.Min(Quantity);
            Quantity -= removed;
            return removed;
        }

        public static void Serialize(ProductBuffer value, BlobWriter writer)
        {
            if (writer.TryStartClassSerialization(value))
            {
                writer.EnqueueDataSerialization(value, (obj, w) =>
                {
                    var buffer = (ProductBuffer)obj;
                    w.WriteInt(buffer.m_capacity.Value);
                    w.WriteGeneric(buffer.Product);
                    w.WriteInt(buffer.Quantity.Value);
                });
            }
        }

        public static ProductBuffer Deserialize(BlobReader reader)
        {
            if (reader.TryStartClassDeserialization(out ProductBuffer result))
            {
                reader.EnqueueDataDeserialization(result, (obj, r) =>
                {
                    var buffer = (ProductBuffer)obj;
                    buffer.m_capacity = new Quantity(r.ReadInt());
                    buffer.Product = r.ReadGenericAs<ProductProto>();
                    buffer.Quantity = new Quantity(r.ReadInt());
                }, null);
            }
            return result;
        }
    }

    public interface IVirtualBufferProvider
    {
        Option<IProductBuffer> GetBuffer(ProductProto product, Option<IEntity> entity);
    }

    /// <summary>Asks each virtual buffer provider among the game's services for a product's buffer.</summary>
    public class VirtualBuffersMap
    {
        private readonly Lyst<object> m_services;

        public VirtualBuffersMap(Lyst<object> services) { m_services = services; }

        public Option<IProductBuffer> GetBuffer(ProductProto product, Option<IEntity> entity) =>
            m_services.OfType<IVirtualBufferProvider>().Select(provider => provider.GetBuffer(product, entity))
                .FirstOrDefault(buffer => buffer.HasValue);
    }
}

namespace Mafi.Core.Factory.Transports
{
    public class TransportProto : StaticEntityProto
    {
        public class Gfx
        {
            public class TransportInstancedRenderingData
            {
            }

            /// <summary>
            /// This stub does not keep materialPath, instancedRenderingData, iconPath or
            /// showInBuildingsMenu, unlike the game's transport graphics data, which holds them for
            /// rendering and the build menu.
            /// </summary>
            public Gfx(string crossSectionLods, bool renderProducts, string materialPath, float transportUvLength, bool renderTransportedProducts,
                string soundOnBuildPrefabPath, string flowIndicator, string verticalConnectorPrefabPath, string pillarAttachments, float uvShiftY,
                TransportInstancedRenderingData instancedRenderingData, float crossSectionRadius, float crossSectionScale, bool usePerProductColoring,
                Option<string> iconPath, bool showInBuildingsMenu, int maxRenderedLod, ImmutableArray<ToolbarEntryData> toolbarCategories)
            {
                CrossSectionLods = crossSectionLods;
                RenderProducts = renderProducts;
                TransportUvLength = transportUvLength;
                RenderTransportedProducts = renderTransportedProducts;
                SoundOnBuildPrefabPath = soundOnBuildPrefabPath;
                FlowIndicator = flowIndicator;
                VerticalConnectorPrefabPath = verticalConnectorPrefabPath;
                PillarAttachments = pillarAttachments;
                UvShiftY = uvShiftY;
                CrossSectionRadius = crossSectionRadius;
                CrossSectionScale = crossSectionScale;
                UsePerProductColoring = usePerProductColoring;
                MaxRenderedLod = maxRenderedLod;
                ToolbarCategories = toolbarCategories;
            }

            public string CrossSectionLods { get; }
            public bool RenderProducts { get; }
            public float TransportUvLength { get; }
            public bool RenderTransportedProducts { get; }
            public string SoundOnBuildPrefabPath { get; }
            public string FlowIndicator { get; }
            public string VerticalConnectorPrefabPath { get; }
            public string PillarAttachments { get; }
            public float UvShiftY { get; }
            public float CrossSectionRadius { get; }
            public float CrossSectionScale { get; }
            public bool UsePerProductColoring { get; }
            public int MaxRenderedLod { get; }
            public ImmutableArray<ToolbarEntryData> ToolbarCategories { get; }
        }

        public TransportProto(ID id, Str strings, RelTile1f surfaceRelativeHeight, Quantity maxQuantityPerTransportedProduct,
            RelTile1f transportedProductsSpacing, RelTile1f speedPerTick, RelTile1f zStepLength, bool needsPillarsAtGround, bool canBeBuried,
            Option<Proto> tileSurfaceWhenOnGround, int maxPillarSupportRadius, IoPortShapeProto portsShape, Electricity baseElectricityCost,
            Percent cornersSharpnessPercent, bool allowMixedProducts, bool isBuildable, EntityCosts costs, Duration constructionDurationPerProduct,
            Gfx graphics) : base(id, strings, costs)
        {
            SurfaceRelativeHeight = surfaceRelativeHeight;
            MaxQuantityPerTransportedProduct = maxQuantityPerTransportedProduct;
            TransportedProductsSpacing = transportedProductsSpacing;
            SpeedPerTick = speedPerTick;
            ZStepLength = zStepLength;
            NeedsPillarsAtGround = needsPillarsAtGround;
            CanBeBuried = canBeBuried;
            TileSurfaceWhenOnGround = tileSurfaceWhenOnGround;
            MaxPillarSupportRadius = maxPillarSupportRadius;
            PortsShape = portsShape;
            BaseElectricityCost = baseElectricityCost;
            CornersSharpnessPercent = cornersSharpnessPercent;
            AllowMixedProducts = allowMixedProducts;
            IsBuildable = isBuildable;
            ConstructionDurationPerProduct = constructionDurationPerProduct;
            Graphics = graphics;
        }

        public RelTile1f SurfaceRelativeHeight { get; }
        public Quantity MaxQuantityPerTransportedProduct { get; }
        public RelTile1f TransportedProductsSpacing { get; }
        public RelTile1f SpeedPerTick { get; }
        public RelTile1f ZStepLength { get; }
        public bool NeedsPillarsAtGround { get; }
        public bool CanBeBuried { get; }
        public Option<Proto> TileSurfaceWhenOnGround { get; }
        public int MaxPillarSupportRadius { get; }
        public IoPortShapeProto PortsShape { get; }
        public Electricity BaseElectricityCost { get; }
        public Percent CornersSharpnessPercent { get; }
        public bool AllowMixedProducts { get; }
        public bool IsBuildable { get; }
        public Duration ConstructionDurationPerProduct { get; }
        public Gfx Graphics { get; }
        public override Type EntityType => typeof(Transport);
    }

    public class Transport : Entity
    {
        public Transport(EntityId id, TransportProto proto) : base(id)
        {
            Ports = ImmutableArray.Create(new IoPortData(this), new IoPortData(this));
        }

        public ImmutableArray<IoPortData> Ports { get; }
    }

    public static class TransportPillarProto
    {
        public static readonly ThicknessTilesI MAX_PILLAR_HEIGHT = new ThicknessTilesI(8);
    }
}

namespace Mafi.Core.Factory.Lifts
{
    public class LiftProto : StaticEntityProto
    {
        /// <summary>
        /// This stub always passes EntityCosts.None, so a lift costs nothing, unlike the game,
        /// where lifts have build costs.
        /// </summary>
        public LiftProto(ID id, Str strings, ThicknessTilesI heightDelta) : base(id, strings, EntityCosts.None) { HeightDelta = heightDelta; }

        public ThicknessTilesI HeightDelta { get; }
        public override Type EntityType => typeof(Lift);
    }

    /// <summary>Moves products up or down between its two ports through an output buffer.</summary>
    public class Lift : Entity
    {
        public static readonly Duration DELAY_BASE = 20.Ticks();
        public static readonly Duration DELAY_PER_HEIGHT = 5.Ticks();
        public static readonly Percent BUFFER_SCALE = 200.Percent();
        private readonly LiftProto m_proto;
        private Percent m_animationSpeed;
        private Duration m_delay;

        public Lift(EntityId id, LiftProto proto) : base(id)
        {
            m_proto = proto;
            Ports = ImmutableArray.Create(new IoPortData(this), new IoPortData(this));
            recomputeBufferSizeAndDelay();
        }

        public ImmutableArray<IoPortData> Ports { get; }
        public Quantity MaxBufferSize { get; private set; }
        public Quantity QuantityInOutputBuffer { get; private set; }
        public Percent AnimationSpeed => m_animationSpeed;
        public Duration Delay => m_delay;

        protected internal override void OnPortsChanged() => recomputeBufferSizeAndDelay();

        protected internal override Quantity ReceiveAsMuchAs(ProductQuantity pq)
        {
            // This stub takes the whole quantity without checking MaxBufferSize and always returns
            // zero, unlike the game's lift, which takes only what fits in its buffer and returns
            // the rest.
            QuantityInOutputBuffer += pq.Quantity;
            return Quantity.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void recomputeBufferSizeAndDelay()
        {
            m_animationSpeed = Percent.Hundred;
            m_delay = DELAY_BASE + DELAY_PER_HEIGHT * m_proto.HeightDelta.Value.Abs();
            // The buffer size is fixed at 1 here, and neither BUFFER_SCALE nor the ports'
            // throughput is used, unlike the game, where the buffer is sized from the throughput
            // of the connected transports.
            MaxBufferSize = new Quantity(1);
        }
    }
}

namespace Mafi.Core.Factory.Sorters
{
    public class SorterProto : StaticEntityProto
    {
        /// <summary>
        /// This stub always passes EntityCosts.None, so a sorter costs nothing, unlike the game,
        /// where sorters have build costs.
        /// </summary>
        public SorterProto(ID id, Str strings) : base(id, strings, EntityCosts.None) { }

        public override Type EntityType => typeof(Sorter);
    }

    /// <summary>Passes products from its input port to its output ports through an output buffer.</summary>
    public class Sorter : Entity
    {
        public static readonly Duration MAX_DELAY = 20.Ticks();
        public static readonly Duration MEDIUM_DELAY = 10.Ticks();
        public static readonly Duration MIN_DELAY = 5.Ticks();
        public static readonly Percent BUFFER_SCALE = 200.Percent();
        private Duration m_delay;

        public Sorter(EntityId id, SorterProto proto) : base(id)
        {
            Ports = ImmutableArray.Create(new IoPortData(this), new IoPortData(this), new IoPortData(this));
            recomputeBufferSizeAndDelay();
        }

        public ImmutableArray<IoPortData> Ports { get; }
        public Quantity MaxBufferSize { get; private set; }
        public Quantity QuantityInOutputBuffer { get; private set; }
        public Duration Delay => m_delay;

        protected internal override void OnPortsChanged() => recomputeBufferSizeAndDelay();

        protected internal override Quantity ReceiveAsMuchAs(ProductQuantity pq)
        {
            // This stub takes everything regardless of MaxBufferSize and returns zero, unlike the
            // game's sorter, which stops accepting once its buffer is full.
            QuantityInOutputBuffer += pq.Quantity;
            return Quantity.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void recomputeBufferSizeAndDelay()
        {
            // The delay is always MEDIUM_DELAY and the buffer is always 1 here, and MIN_DELAY,
            // MAX_DELAY and BUFFER_SCALE are never used, unlike the game, which recomputes both
            // from the connected ports.
            m_delay = MEDIUM_DELAY;
            MaxBufferSize = new Quantity(1);
        }
    }
}

namespace Mafi.Core.Factory.Zippers
{
    public class ZipperProto : LayoutEntityProto
    {
        public ZipperProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Electricity electricityConsumed, bool unused6, Gfx graphics)
            : base(id, strings, layout, costs, graphics)
        {
            ElectricityConsumed = electricityConsumed;
        }

        public Electricity ElectricityConsumed { get; }
    }
}

namespace Mafi.Core.Factory.Recipes
{
    public class RecipeProto : Proto
    {
        public new record ID(string Value) : Proto.ID(Value);

        /// <summary>
        /// This stub drops duration, so a recipe keeps only its inputs and outputs, unlike the
        /// game, where every recipe keeps how long it takes.
        /// </summary>
        public RecipeProto(ID id, Str strings, Duration duration, ImmutableArray<ProductQuantity> inputs, ImmutableArray<ProductQuantity> outputs)
            : base(id, strings)
        {
            Inputs = inputs;
            Outputs = outputs;
        }

        public ImmutableArray<ProductQuantity> Inputs { get; }
        public ImmutableArray<ProductQuantity> Outputs { get; }
    }
}

namespace Mafi.Core.Factory.Machines
{
    /// <summary>Parameters that the stand-in does not use are named by position.</summary>
    public class MachineProto : LayoutEntityProto
    {
        public new record ID(string Value) : StaticEntityProto.ID(Value);

        public new class Gfx : LayoutEntityProto.Gfx
        {
            public Gfx(string prefabPath, Option<string> iconPath = default) : base(prefabPath, iconPath: iconPath) { }
        }

        private readonly Lyst<RecipeProto> m_recipes = new Lyst<RecipeProto>();

        /// <summary>
        /// This stub drops electricityConsumed, unlike the game, where a machine keeps its power
        /// draw and needs electricity to run.
        /// </summary>
        public MachineProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Electricity electricityConsumed, Computing unused6,
            int? unused7, bool unused8, ImmutableArray<AnimationParams> unused9, Gfx graphics, int? unused11, bool unused12, bool unused13,
            Upoints? unused14, System.Collections.Generic.IEnumerable<Tag> unused15) : base(id, strings, layout, costs, graphics)
        {
        }

        public ImmutableArray<RecipeProto> Recipes => m_recipes.ToImmutableArray();
        public override Type EntityType => typeof(Machine);

        public void AddRecipe(RecipeProto recipe) => m_recipes.Add(recipe);
    }

    public class Machine : Entity
    {
        private MachineProto m_proto;
        private VirtualBuffersMap m_virtualBuffersMap;
        private Lyst<ProductBuffer> m_outputBuffers = new Lyst<ProductBuffer>();

        /// <summary>
        /// This stub ignores the transform, context, unlocked protos, vehicle buffers, maintenance
        /// and animation factories, keeping only the proto and the virtual buffers map, unlike the
        /// game's machine, which is set up from all of them.
        /// </summary>
        public Machine(EntityId id, MachineProto proto, TileTransform transform, EntityContext context, VirtualBuffersMap virtualBuffersMap,
            UnlockedProtosDb unlockedProtosDb, IVehicleBuffersRegistry vehicleBuffersRegistry,
            IEntityMaintenanceProvidersFactory maintenanceProvidersFactory, IAnimationStateFactory animationStateFactory) : base(id)
        {
            m_proto = proto;
            m_virtualBuffersMap = virtualBuffersMap;
        }

        public MachineProto Proto => m_proto;

        /// <summary>Whether outputs go into the virtual buffers of the game rather than into the machine's own.</summary>
        protected virtual bool UsesVirtualLimitedBuffers => false;

        /// <summary>Puts each output of the finished recipe into its buffer.</summary>
        public void CompleteRecipe(RecipeProto recipe)
        {
            foreach (ProductQuantity output in recipe.Outputs)
            {
                IProductBuffer buffer = UsesVirtualLimitedBuffers ? m_virtualBuffersMap.GetBuffer(output.Product, this).Value : getOwnOutput(output.Product);
                buffer.StoreAsMuchAs(output.Quantity);
            }
        }

        private ProductBuffer getOwnOutput(ProductProto product)
        {
            ProductBuffer buffer = m_outputBuffers.FirstOrDefault(b => b.Product == product);
            if (buffer == null)
            {
                // The stub's own output buffers get Quantity.MaxValue capacity, so they never
                // fill, unlike the game, where a machine's output buffers are limited and a full
                // one holds up production.
                m_outputBuffers.Add(buffer = new ProductBuffer(Quantity.MaxValue, product));
            }
            return buffer;
        }

        protected virtual void SerializeData(BlobWriter writer)
        {
            writer.WriteInt(Id.Value);
            writer.WriteGeneric(m_proto);
            writer.WriteInt(m_outputBuffers.Count);
            m_outputBuffers.ForEach(buffer => ProductBuffer.Serialize(buffer, writer));
        }

        protected virtual void DeserializeData(BlobReader reader)
        {
            Id = new EntityId(reader.ReadInt());
            m_proto = reader.ReadGenericAs<MachineProto>();
            m_outputBuffers = new Lyst<ProductBuffer>();
            for (int count = reader.ReadInt(); count > 0; count--)
            {
                m_outputBuffers.Add(ProductBuffer.Deserialize(reader));
            }
        }
    }
}
