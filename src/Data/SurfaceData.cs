/*
 * Adds two extra buildable terrain surfaces, a darker concrete and a darker reinforced concrete,
 * to the prototype database. RegisterData runs the two registration methods one after the other.
 * Each method looks up the concrete slab product and combines a mod albedo array with the base
 * game's matching normal and smoothmetal arrays into a TileSurfaceTextureSpec. It wraps that spec
 * with an edge spec, the same 0.25f value and an icon path into a Gfx, then adds a
 * TerrainTileSurfaceProto under an id from ModIds.TerrainMaterials. All texture paths, edge specs
 * and icon paths are private static read-only state that only these methods read.
 */
using Mafi;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Terrain;

namespace IndustrialExpansion.Data
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to the assembly. It holds no instance
    /// fields, so calling RegisterData on any instance has the same effect: logging plus the two
    /// prototypes added to the registrator's database.
    /// </summary>
    class SurfaceData : IModData
    {
        // --- Vanilla concrete normal and smoothmetal textures ---

        private static readonly string[] VanillaConcreteNormalPaths = {
            "Assets/base/terrain/surfaces/concrete/concreteBlock1a-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1b-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1c-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1d-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1e-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1f-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1g-256-normals.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1h-256-normals.png"
        };

        /// <summary>
        /// Three arrays are handed together to TileSurfaceTextureSpec for plain dark concrete, and
        /// each holds eight paths in the same tile order (1a to 1h here, _0 to _7 in the albedo
        /// array). Adding or removing a tile in one array means doing the same in the other two, so
        /// lengths and positions still line up.
        /// </summary>
        private static readonly string[] VanillaConcreteSmoothMetalPaths = {
            "Assets/base/terrain/surfaces/concrete/concreteBlock1a-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1b-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1c-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1d-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1e-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1f-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1g-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concrete/concreteBlock1h-256-smoothmetal.png"
        };

        // --- All 8 darker albedo tiles ---

        private static readonly string[] DarkConcreteAlbedoPaths = {
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_0.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_1.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_2.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_3.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_4.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_5.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_6.png",
            "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_7.png"
        };

        // --- Edge textures so the surface connects cleanly to adjacent terrain ---

        private static readonly TileSurfacesEdgesSpec DarkConcreteEdgesSpec = new TileSurfacesEdgesSpec(
            "Assets/Surfaces/DarkConcrete/Textures/Edges/A-albedo.png",
            "Assets/base/terrain/surfaces/concreteedges/A-normals.png",
            "Assets/base/terrain/surfaces/concreteedges/A-smoothmetal.png",
            "Assets/Surfaces/DarkConcrete/Textures/Edges/B-albedo.png",
            "Assets/base/terrain/surfaces/concreteedges/B-normals.png",
            "Assets/base/terrain/surfaces/concreteedges/B-smoothmetal.png",
            "Assets/Surfaces/DarkConcrete/Textures/Edges/C-albedo.png",
            "Assets/base/terrain/surfaces/concreteedges/C-normals.png",
            "Assets/base/terrain/surfaces/concreteedges/C-smoothmetal.png",
            "Assets/Surfaces/DarkConcrete/Textures/Edges/D-albedo.png",
            "Assets/base/terrain/surfaces/concreteedges/D-normals.png",
            "Assets/base/terrain/surfaces/concreteedges/D-smoothmetal.png"
        );

        // --- Vanilla reinforced concrete normal and smoothmetal textures ---

        private static readonly string[] VanillaReinforcedConcreteNormalPaths = {
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1a-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1b-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1c-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1d-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1e-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1f-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1g-256-normals.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1h-256-normals.png"
        };

        /// <summary>
        /// Reinforced counterpart of the smoothmetal array above, again eight entries in 1a to 1h
        /// order to match its normal and albedo arrays. The reinforced edge spec below names its
        /// base game files with an underscore (A_normals.png), while the plain concrete edge spec
        /// uses a hyphen (A-normals.png). Edge paths therefore cannot be copied between the two
        /// specs by swapping only the folder name.
        /// </summary>
        private static readonly string[] VanillaReinforcedConcreteSmoothMetalPaths = {
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1a-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1b-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1c-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1d-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1e-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1f-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1g-256-smoothmetal.png",
            "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1h-256-smoothmetal.png"
        };

        // --- All darker reinforced concrete albedo texture---

        private static readonly string[] DarkReinforcedConcreteAlbedoPaths = {
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_0.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_1.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_2.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_3.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_4.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_5.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_6.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Main/DarkReinforcedConcrete_7.png"
        };

        // --- Edge textures so the darker surface connects cleanly to adjacent terrain ---

        private static readonly TileSurfacesEdgesSpec DarkReinforcedConcreteEdgesSpec = new TileSurfacesEdgesSpec(
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Edges/A-albedo.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/A_normals.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/A_smoothmetal.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Edges/B-albedo.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/B_normals.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/B_smoothmetal.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Edges/C-albedo.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/C_normals.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/C_smoothmetal.png",
            "Assets/Surfaces/DarkReinforcedConcrete/Textures/Edges/D-albedo.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/D_normals.png",
            "Assets/base/terrain/surfaces/concretereinforcededges/D_smoothmetal.png"
        );
        /// <summary>
        /// Icon for the dark concrete surface, passed as the last argument of the Gfx built in
        /// RegisterDarkConcrete. Unlike the texture paths, which are static readonly arrays or
        /// specs, it is a const string.
        /// </summary>
        private const string DarkConcreteIconPath = "Assets/Surfaces/DarkConcrete/Icons/DarkConcreteIcon.png";
        /// <summary>
        /// Icon for the dark reinforced surface, read only by RegisterDarkReinforcedConcrete.
        /// </summary>
        private const string DarkReinforcedConcreteIconPath = "Assets/Surfaces/DarkReinforcedConcrete/Icons/DarkReinforcedConcreteIcon.png";
        /// <summary>
        /// Entry point required by IModData. It receives the registrator whose PrototypesDb both
        /// methods read from and add to. Both methods look up the concrete slab with GetOrThrow, so
        /// that product must already be in the database when this runs; otherwise the first call
        /// throws and neither surface is added.
        /// </summary>
        public void RegisterData(ProtoRegistrator registrator)
        {
            // Logged before any work, so a log that shows this line without the per-surface lines
            // written inside the two methods points at a failure during registration.
            Log.Info("[IndustrialExpansion] SurfacesData: Registering extra surfaces data");
            // Dark concrete goes first; if its registration throws, the reinforced variant on the
            // next line is never attempted.
            RegisterDarkConcrete(registrator);
            RegisterDarkReinforcedConcrete(registrator);
        }

        // --- Registration Functions ---

        private void RegisterDarkConcrete(ProtoRegistrator registrator)
        {
            // Prototype database of the proto registrator.
            ProtosDb protosDb = registrator.PrototypesDb;

            // Concrete slab cost.
            ProductProto concrete = protosDb.GetOrThrow<ProductProto>(Mafi.Base.Ids.Products.ConcreteSlab);

            // Full texture set: 8 tiles with normals and smoothmetal.
            TileSurfaceTextureSpec normalTileSpec = new TileSurfaceTextureSpec(
                DarkConcreteAlbedoPaths.ToImmutableArray(),
                VanillaConcreteNormalPaths.ToImmutableArray(),
                VanillaConcreteSmoothMetalPaths.ToImmutableArray(),
                false);

            // No added color on terrain.
            TerrainTileSurfaceProto.Gfx gfx = new TerrainTileSurfaceProto.Gfx(
                normalTileSpec,
                DarkConcreteEdgesSpec,
                0.25f,
                null,
                DarkConcreteIconPath);

            // Only requirement is research (not set) and prerequisites. Reqs={} means no prerequisites are needed.
            ImmutableArray<Proto.ID> reqs = ImmutableArray.Create<Proto.ID>();

            // Add a new surface to the list of buildable surfaces.
            protosDb.Add(new TerrainTileSurfaceProto(
                ModIds.TerrainMaterials.DarkConcrete, //id
                Proto.CreateStr(
                    ModIds.TerrainMaterials.DarkConcrete,
                    "Concrete surface (Darker)",
                    null,
                    "A darker variant of the standard concrete surface. Same durability and cost."),
                Percent.FromFloat(0.8f),
                concrete.WithQuantity(1),
                true,
                reqs,
                gfx), false);
            // Reached only after protosDb.Add has returned, so this line confirms the prototype
            // was added rather than merely attempted.
            Log.Info("[IndustrialExpansion] SurfacesData: Dark concrete surface registered");
        }
        /// <summary>
        /// Same steps as RegisterDarkConcrete, with the reinforced texture arrays, reinforced edge
        /// spec, icon, id and texts swapped in. The cost is still one concrete slab, and the
        /// Percent.FromFloat(0.8f), 0.25f and true arguments are identical to the plain variant's.
        /// A change to either method's values has to be copied by hand if the two surfaces should
        /// stay alike.
        /// </summary>
        private void RegisterDarkReinforcedConcrete(ProtoRegistrator registrator)
        {
            // Prototype database of the proto registrator.
            ProtosDb protosDb = registrator.PrototypesDb;

            // Concrete slab cost.
            ProductProto concrete = protosDb.GetOrThrow<ProductProto>(Mafi.Base.Ids.Products.ConcreteSlab);

            // Full texture set: 8 tiles with normals and smoothmetal.
            TileSurfaceTextureSpec normalTileSpec = new TileSurfaceTextureSpec(
                DarkReinforcedConcreteAlbedoPaths.ToImmutableArray(),
                VanillaReinforcedConcreteNormalPaths.ToImmutableArray(),
                VanillaReinforcedConcreteSmoothMetalPaths.ToImmutableArray(),
                false);

            // No added color on terrain.
            TerrainTileSurfaceProto.Gfx gfx = new TerrainTileSurfaceProto.Gfx(
                normalTileSpec,
                DarkReinforcedConcreteEdgesSpec, 
                0.25f,
                null,
                DarkReinforcedConcreteIconPath);

            // Only requirement is research (not set) and prerequisites. Reqs={} means no prerequisites are needed.
            ImmutableArray<Proto.ID> reqs = ImmutableArray.Create<Proto.ID>();

            // Add a new surface to the list of buildable surfaces.
            protosDb.Add(new TerrainTileSurfaceProto(
                ModIds.TerrainMaterials.DarkReinforcedConcrete, //id
                Proto.CreateStr(
                    ModIds.TerrainMaterials.DarkReinforcedConcrete,
                    "Reinforced surface (Darker)",
                    null,
                    "A darker variant of the standard reinforced surface. Same durability and cost."),
                Percent.FromFloat(0.8f),
                concrete.WithQuantity(1),
                true,
                reqs,
                gfx), false);
            // Final log line for the second surface; it appears only if both surfaces were added
            // without an exception.
            Log.Info("[IndustrialExpansion] SurfacesData: Dark reinforced surface registered");
        }
    }
}
