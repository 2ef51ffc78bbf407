/*
 * Checks that the mod's prototypes are registered as expected. This covers the medium retaining
 * wall's tier chain, layout and cost, and the dark surfaces' texture paths and tile cost. It also
 * covers each research node's parent, unlocked protos and description. Each test starts its own
 * host and looks prototypes up by ID in ProtosDb.
 */
using System.Linq;
using Mafi.Base;
using Mafi.Base.Prototypes.Buildings;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Terrain;
using Xunit;

namespace IndustrialExpansion.Tests
{
    public class WallSurfaceResearchTests
    {
        [Fact]
        public void Medium_wall_sits_between_straight_walls_1_and_4_with_a_buildable_middle_row()
        {
            var host = TestHost.Start();
            var db = host.ProtosDb;
            var medium = db.GetOrThrow<RetainingWallProto>(ModIds.Buildings.RetainingWallMedium);

            // Assert.Same requires the same prototype instances, so the NextTier chain must run
            // Straight1, then Medium, then Straight4.
            Assert.Same(medium, db.GetOrThrow<RetainingWallProto>(Ids.Buildings.RetainingWallStraight1).NextTier.Value);
            Assert.Same(db.GetOrThrow<RetainingWallProto>(Ids.Buildings.RetainingWallStraight4), medium.NextTier.Value);
            Assert.Contains("more than 5 units of height", medium.Strings.DescShort.TranslatedString);
            // The footprint must be exactly these four tiles of a 2x2 square, in this order.
            Assert.Equal(new[] { (0, 0), (1, 0), (0, 1), (1, 1) }, medium.Layout.Tiles.Select(t => (t.Position.X, t.Position.Y)));
            Assert.All(medium.Layout.Tiles, tile => Assert.Equal(LayoutTileConstraint.Ground | LayoutTileConstraint.Offshore, tile.Spec.Constraint));
            Assert.Equal(9, medium.Layout.RetainingVertices.Length);
            // Of the nine retaining vertices, exactly those with Y equal to 1 carry the Buildable
            // flag. Every other vertex must lack it.
            Assert.All(medium.Layout.RetainingVertices, v => Assert.Equal(v.Position.Y == 1, v.Constraint.HasFlag(LayoutTileConstraint.Buildable)));
            Assert.Equal(1, medium.Layout.CollapseThreshold);
            // The wall must cost the same as the RetainingWall2 cost set once that set is mapped
            // through the registrator.
            Assert.Equal(Costs.Buildings.RetainingWall2.MapToEntityCosts(host.Registrator).Products, medium.Costs.Products);
        }

        [Theory]
        [InlineData("DarkConcrete", "Assets/Surfaces/DarkConcrete/", "Assets/base/terrain/surfaces/concrete/concreteBlock1")]
        [InlineData("DarkReinforcedConcrete", "Assets/Surfaces/DarkReinforcedConcrete/", "Assets/base/terrain/surfaces/concretereinforced/ReinforcedConcrete1")]
        public void Dark_surfaces_have_their_own_albedo_the_vanilla_normals_and_cost_one_concrete_slab(string id, string ownPath, string vanillaPath)
        {
            var db = TestHost.Start().ProtosDb;
            var surface = db.GetOrThrow<TerrainTileSurfaceProto>(new Proto.ID(id));
            var textures = surface.Graphics.TextureSpec;

            // The eight albedo paths run from index 0 to 7 under the surface's own folder. For
            // example, DarkConcrete gives
            // "Assets/Surfaces/DarkConcrete/Textures/Main/DarkConcrete_0.png".
            Assert.Equal(Enumerable.Range(0, 8).Select(i => $"{ownPath}Textures/Main/{id}_{i}.png"), textures.AlbedoPaths);
            // There must be eight distinct normal maps, and all of them must come from the vanilla
            // folder in the theory row.
            Assert.Equal(8, textures.NormalsPaths.Distinct().Count());
            Assert.All(textures.NormalsPaths, path => Assert.StartsWith(vanillaPath, path));
            // Zip pairs the paths by index. Each smoothmetal path must equal its normals path with
            // "normals" replaced by "smoothmetal".
            Assert.All(textures.NormalsPaths.Zip(textures.SmoothMetalPaths),
                pair => Assert.Equal(pair.First.Replace("normals", "smoothmetal"), pair.Second));
            // There are twelve edge textures, and only the first one's path is checked against the
            // surface's own folder.
            Assert.Equal($"{ownPath}Textures/Edges/A-albedo.png", surface.Graphics.EdgesSpec.Paths[0]);
            Assert.Equal(12, surface.Graphics.EdgesSpec.Paths.Length);
            Assert.Equal($"{ownPath}Icons/{id}Icon.png", surface.Graphics.IconPath);
            // Each tile must cost exactly one concrete slab.
            Assert.Equal(db.GetOrThrow<ProductProto>(Ids.Products.ConcreteSlab).WithQuantity(1), surface.CostPerTile);
        }

        [Fact]
        public void Each_research_node_hangs_under_its_parent_and_unlocks_its_protos()
        {
            var db = TestHost.Start().ProtosDb;
            (ResearchNodeProto.ID Node, ResearchNodeProto.ID Parent, Proto.ID[] Unlocks)[] nodes =
            {
                (ModIds.Research.Darker, Ids.Research.CustomSurfaces, new Proto.ID[] { ModIds.TerrainMaterials.DarkConcrete }),
                (ModIds.Research.Darkerto, Ids.Research.RocketAssemblyAndLaunch, new Proto.ID[] { ModIds.TerrainMaterials.DarkReinforcedConcrete }),
                (ModIds.Research.ConveyorBeltsT4, Ids.Research.ConveyorBeltsT3,
                    new Proto.ID[] { ModIds.Transports.FlatConveyorT4, ModIds.Transports.LooseMaterialConveyorT4 }),
                (ModIds.Research.MoreBalancer, Ids.Research.Balancers, typeof(ModIds.Balancers).GetFields().Select(f => (Proto.ID)f.GetValue(null)).ToArray()),
                (ModIds.Research.MoreRetainingWall, Ids.Research.RetainingWalls, new Proto.ID[] { ModIds.Buildings.RetainingWallMedium }),
                (ModIds.Research.MoreShips, Ids.Research.CargoDepotT4, new Proto.ID[] { ModIds.Buildings.CargoDepotT5, ModIds.Buildings.CargoDepotT6 }),
                (ModIds.Research.BuildCargoShip, ModIds.Research.MoreShips, new Proto.ID[] { ModIds.Machines.CargoShipDryDock }),
            };
            // Each tuple gives a node, its expected single parent and the protos it must unlock.
            // The balancer node's list comes from reflection over every static field of
            // ModIds.Balancers, so any balancer field added there must also be unlocked by that
            // node.
            foreach (var (nodeId, parentId, unlocks) in nodes)
            {
                var node = db.GetOrThrow<ResearchNodeProto>(nodeId);

                // Assert.Single fails when the node has no parent or several parents, and
                // otherwise returns the only one for the identity check.
                Assert.Same(db.GetOrThrow<ResearchNodeProto>(parentId), Assert.Single(node.Parents));
                // Both sides are compared as sorted ID values, so the order of units does not
                // matter but a duplicate or missing unlock does.
                Assert.Equal(unlocks.Select(id => id.Value).OrderBy(v => v), node.Units.Select(unit => unit.Id.Value).OrderBy(v => v));
                // Every listed node must have a non-empty translated short description.
                Assert.False(string.IsNullOrEmpty(node.Strings.DescShort.TranslatedString));
            }
        }
    }
}
