// Stand-in for the game: terrain surfaces, retaining walls, research nodes and the research builder.
using System;
using System.Linq;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Terrain;

namespace Mafi.Core.Terrain
{
    public class TileSurfaceTextureSpec
    {
        public TileSurfaceTextureSpec(ImmutableArray<string> albedoPaths, ImmutableArray<string> normalsPaths, ImmutableArray<string> smoothMetalPaths, bool unused4)
        {
            AlbedoPaths = albedoPaths;
            NormalsPaths = normalsPaths;
            SmoothMetalPaths = smoothMetalPaths;
        }

        public ImmutableArray<string> AlbedoPaths { get; }
        public ImmutableArray<string> NormalsPaths { get; }
        public ImmutableArray<string> SmoothMetalPaths { get; }
    }

    /// <summary>Albedo, normals and smoothmetal of the edges A, B, C and D, in that order.</summary>
    public class TileSurfacesEdgesSpec
    {
        public TileSurfacesEdgesSpec(string aAlbedo, string aNormals, string aSmoothMetal, string bAlbedo, string bNormals, string bSmoothMetal,
            string cAlbedo, string cNormals, string cSmoothMetal, string dAlbedo, string dNormals, string dSmoothMetal)
        {
            Paths = ImmutableArray.Create(aAlbedo, aNormals, aSmoothMetal, bAlbedo, bNormals, bSmoothMetal,
                cAlbedo, cNormals, cSmoothMetal, dAlbedo, dNormals, dSmoothMetal);
        }

        public ImmutableArray<string> Paths { get; }
    }

    public class TerrainTileSurfaceProto : Proto
    {
        /// <summary>Parameters that the stand-in does not use are named by position.</summary>
        public class Gfx
        {
            public Gfx(TileSurfaceTextureSpec textureSpec, TileSurfacesEdgesSpec edgesSpec, float unused3, object unused4, string iconPath)
            {
                TextureSpec = textureSpec;
                EdgesSpec = edgesSpec;
                IconPath = iconPath;
            }

            public TileSurfaceTextureSpec TextureSpec { get; }
            public TileSurfacesEdgesSpec EdgesSpec { get; }
            public string IconPath { get; }
        }

        public TerrainTileSurfaceProto(ID id, Str strings, Percent factor, ProductQuantity costPerTile, bool isBuildable,
            ImmutableArray<ID> requirements, Gfx graphics) : base(id, strings)
        {
            Factor = factor;
            CostPerTile = costPerTile;
            IsBuildable = isBuildable;
            Requirements = requirements;
            Graphics = graphics;
        }

        public Percent Factor { get; }
        public ProductQuantity CostPerTile { get; }
        public bool IsBuildable { get; }
        public ImmutableArray<ID> Requirements { get; }
        public Gfx Graphics { get; }
    }
}

namespace Mafi.Base.Prototypes.Buildings
{
    public class RetainingWallProto : LayoutEntityProto
    {
        public RetainingWallProto(ID id, Str strings, EntityLayout layout, EntityCosts costs, Gfx graphics) : base(id, strings, layout, costs, graphics) { }
    }
}

namespace Mafi.Core.Research
{
    public class ResearchNodeProto : Proto
    {
        public new record ID(string Value) : Proto.ID(Value);

        public ResearchNodeProto(ID id, Str strings, int cost, Vector2i gridPosition, ImmutableArray<ResearchNodeProto> parents, ImmutableArray<Proto> units)
            : base(id, strings)
        {
            Cost = cost;
            GridPosition = gridPosition;
            Parents = parents;
            Units = units;
        }

        public int Cost { get; }
        public Vector2i GridPosition { get; }
        public ImmutableArray<ResearchNodeProto> Parents { get; }
        /// <summary>The protos that the node unlocks.</summary>
        public ImmutableArray<Proto> Units { get; }
    }
}

namespace Mafi.Base.Prototypes.Research
{
    /// <summary>Research points of the base game's nodes.</summary>
    public static class ResearchCosts
    {
        public const int CustomSurfaces = 40;
        public const int Logistics = 60;
        public const int Buildings = 80;
    }

    public class ResearchNodeProtoBuilder
    {
        private readonly ProtosDb m_protosDb;

        public ResearchNodeProtoBuilder(ProtosDb protosDb) { m_protosDb = protosDb; }

        /// <summary>
        /// This stub ignores translationComment, here and in Description, unlike the game, which
        /// keeps it with the localized text as a note for translators.
        /// </summary>
        public State Start(string name, ResearchNodeProto.ID id, int cost, string translationComment) => new State(m_protosDb, id, name, cost);

        public class State
        {
            private readonly ProtosDb m_protosDb;
            private readonly ResearchNodeProto.ID m_id;
            private readonly string m_name;
            private readonly int m_cost;
            private readonly Lyst<ResearchNodeProto> m_parents = new Lyst<ResearchNodeProto>();
            private readonly Lyst<Func<Proto>> m_units = new Lyst<Func<Proto>>();
            private string m_description;
            private Vector2i m_gridPosition;

            internal State(ProtosDb protosDb, ResearchNodeProto.ID id, string name, int cost)
            {
                m_protosDb = protosDb;
                m_id = id;
                m_name = name;
                m_cost = cost;
            }

            public State Description(string description, string translationComment)
            {
                m_description = description;
                return this;
            }

            public State SetGridPosition(Vector2i position)
            {
                m_gridPosition = position;
                return this;
            }

            public State AddParents(params ResearchNodeProto[] parents)
            {
                m_parents.AddRange(parents);
                return this;
            }

            public State AddSurfaceToUnlock(Proto.ID surfaceId)
            {
                m_units.Add(() => m_protosDb.GetOrThrow<TerrainTileSurfaceProto>(surfaceId));
                return this;
            }

            public State AddProtoToUnlock(Proto.ID protoId)
            {
                m_units.Add(() => m_protosDb.GetOrThrow<Proto>(protoId));
                return this;
            }

            /// <summary>Resolves what the node unlocks, so it fails when one of those is not registered yet.</summary>
            public ResearchNodeProto BuildAndAdd() => m_protosDb.Add(new ResearchNodeProto(m_id, Proto.CreateStr(m_id, m_name, m_description),
                m_cost, m_gridPosition, m_parents.ToImmutableArray(), m_units.Select(unit => unit()).ToImmutableArray()));
        }
    }
}
