// Stand-in for the game: protos, the prototypes db, the registrator that a mod is handed and the
// base classes of entity protos.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Base.Prototypes.Research;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Localization;

namespace Mafi.Core.Prototypes
{
    /// <summary>
    /// Protos are keyed in ProtosDb by their id string, so ids of different ID subtypes with equal
    /// text collide, and a second Add of the same id throws. The registrator shares the db with its
    /// layout parser and research builder. EntityCostsTpl resolves products through the db when
    /// costs are mapped, unless costs are disabled, so products must be added before that.
    /// </summary>
    public abstract class Proto
    {
        public record ID(string Value)
        {
            public sealed override string ToString() => Value;
        }

        public readonly record struct Str(LocStr Name, LocStr DescShort);

        protected Proto(ID id, Str strings)
        {
            Id = id;
            Strings = strings;
        }

        public ID Id { get; }
        public Str Strings { get; }

        public static Str CreateStr(ID id, string name, string descShort = null, string translationComment = null) =>
            new Str(Loc.Str(id.Value + "__name", name, translationComment), Loc.Str(id.Value + "__desc", descShort ?? "", translationComment));

        public static Str CreateStrFromLocalized(ID id, LocStr name, LocStr descShort) => new Str(name, descShort);

        public override string ToString() => Id.Value;
    }

    /// <summary>All protos by id, in the order in which they were added.</summary>
    public class ProtosDb
    {
        private readonly Dictionary<string, Proto> m_protos = new Dictionary<string, Proto>();
        private readonly Lyst<Proto> m_all = new Lyst<Proto>();

        public IReadOnlyList<Proto> All => m_all;

        /// <summary>The flag belongs to the game; the stand-in does not use it.</summary>
        public T Add<T>(T proto, bool unused2 = true) where T : Proto
        {
            if (!m_protos.TryAdd(proto.Id.Value, proto))
            {
                throw new InvalidOperationException($"A proto with id '{proto.Id}' is already registered.");
            }
            m_all.Add(proto);
            return proto;
        }

        public bool TryGetProto<T>(Proto.ID id, out T proto) where T : Proto
        {
            proto = m_protos.GetValueOrDefault(id.Value) as T;
            return proto != null;
        }

        public T GetOrThrow<T>(Proto.ID id) where T : Proto =>
            TryGetProto(id, out T proto) ? proto : throw new KeyNotFoundException($"No {typeof(T).Name} is registered under id '{id}'.");
    }

    /// <summary>A toolbar category of the build menu.</summary>
    public class ToolbarEntryData : Proto
    {
        public ToolbarEntryData(ID id, Str strings) : base(id, strings) { }
    }

    public class UnlockedProtosDb
    {
    }

    public class Tag
    {
    }
}

namespace Mafi.Core.Mods
{
    /// <summary>The start class of a mod: the game creates it and hands it the registrator.</summary>
    public interface IMod
    {
        void RegisterPrototypes(ProtoRegistrator registrator);
    }

    public interface IModData
    {
        void RegisterData(ProtoRegistrator registrator);
    }

    public class ProtoRegistrator
    {
        public ProtoRegistrator(ProtosDb prototypesDb, bool disableAllProtoCosts)
        {
            PrototypesDb = prototypesDb;
            DisableAllProtoCosts = disableAllProtoCosts;
            LayoutParser = new EntityLayoutParser(prototypesDb);
            ResearchNodeProtoBuilder = new ResearchNodeProtoBuilder(prototypesDb);
        }

        public ProtosDb PrototypesDb { get; }
        public bool DisableAllProtoCosts { get; }
        public IEntityLayoutParser LayoutParser { get; }
        public ResearchNodeProtoBuilder ResearchNodeProtoBuilder { get; }

        /// <summary>The registered toolbar categories among the given ids.</summary>
        public ImmutableArray<ToolbarEntryData> GetCategoriesProtos(Proto.ID[] ids) =>
            PrototypesDb.All.OfType<ToolbarEntryData>().Where(category => ids.Contains(category.Id)).ToImmutableArray();
    }
}

namespace Mafi.Core.Entities.Static
{
    public record EntityCosts(ImmutableArray<ProductQuantity> Products)
    {
        public static readonly EntityCosts None = new EntityCosts(ImmutableArray<ProductQuantity>.Empty);
    }

    /// <summary>Costs by product id, resolved through the prototypes db.</summary>
    public class EntityCostsTpl
    {
        private readonly (ProductProto.ID Product, int Quantity)[] m_products;

        public EntityCostsTpl(params (ProductProto.ID, int)[] products) { m_products = products; }

        public EntityCosts MapToEntityCosts(Mods.ProtoRegistrator registrator) => registrator.DisableAllProtoCosts
            ? EntityCosts.None
            : new EntityCosts(m_products.Select(p => registrator.PrototypesDb.GetOrThrow<ProductProto>(p.Product).WithQuantity(p.Quantity)).ToImmutableArray());
    }

    public readonly record struct TileTransform;

    public abstract class StaticEntityProto : Proto
    {
        public new record ID(string Value) : Proto.ID(Value);

        protected StaticEntityProto(ID id, Str strings, EntityCosts costs) : base(id, strings)
        {
            Costs = costs;
        }

        public EntityCosts Costs { get; }
        public Option<StaticEntityProto> NextTier { get; private set; }

        /// <summary>The type of the entity that the game creates from this proto.</summary>
        public virtual Type EntityType => null;

        public void SetNextTier(StaticEntityProto nextTier, bool unused2) => NextTier = nextTier;
        public void SetNextTierIndirect(StaticEntityProto nextTier, bool unused2) => NextTier = nextTier;
    }
}

namespace Mafi.Core.Entities.Static.Layout
{
    public class LayoutEntityProto : StaticEntityProto
    {
        /// <summary>Graphics: asset paths and build-menu data, which nothing draws in the stand-in. Parameters that it does not use are named by position.</summary>
        public class Gfx
        {
            public Gfx(string prefabPath, RelTile3f unused2 = default, Option<string> iconPath = default, ColorRgba unused4 = default,
                bool showInBuildingsMenu = true, object unused6 = null, ImmutableArray<ToolbarEntryData> toolbarCategories = default,
                bool unused8 = false, bool unused9 = false, object unused10 = null, object unused11 = null,
                ImmutableArray<string> unused12 = default, object unused13 = null, int unused14 = 0)
            {
            }
        }

        public LayoutEntityProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Gfx graphics) : base(id, strings, costs)
        {
            Layout = layout;
            Graphics = graphics;
        }

        public EntityLayout Layout { get; }
        public Gfx Graphics { get; }
    }
}

namespace Mafi.Core.Entities.Dynamic
{
    public abstract class DynamicEntityProto : Proto
    {
        public new record ID(string Value) : Proto.ID(Value);

        protected DynamicEntityProto(ID id, Str strings) : base(id, strings) { }
    }
}
