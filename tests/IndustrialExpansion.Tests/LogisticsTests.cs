/*
 * Checks the logistics protos the mod adds: fourth-tier flat and loose material conveyors, and
 * twelve balancers. OtherTier4Mod stands for a second mod that hangs its own tier 4 after the flat
 * tier-3 conveyor. A host started with that assembly shows the mod leaving out its conveyors and
 * their research while still adding the balancers. Each test starts its own host, one of them with
 * proto costs disabled.
 */
using System;
using System.Linq;
using Mafi;
using Mafi.Base;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Factory.Zippers;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Xunit;

namespace IndustrialExpansion.Tests
{
    /// <summary>Another mod that puts its own fourth tier after the tier-3 conveyors.</summary>
    public class OtherTier4Mod : IMod
    {
        public void RegisterPrototypes(ProtoRegistrator registrator)
        {
            // The new proto copies most settings of the flat tier-3 conveyor and changes only its
            // id, its name and a maximum of 4 per transported product.
            var flatT3 = registrator.PrototypesDb.GetOrThrow<TransportProto>(Ids.Transports.FlatConveyorT3);
            var id = new StaticEntityProto.ID("OtherFlatConveyorT4");
            var otherT4 = registrator.PrototypesDb.Add(new TransportProto(id, Proto.CreateStr(id, "Other IV"), flatT3.SurfaceRelativeHeight, 4.Quantity(),
                flatT3.TransportedProductsSpacing, flatT3.SpeedPerTick, flatT3.ZStepLength, true, true, flatT3.TileSurfaceWhenOnGround, 4,
                flatT3.PortsShape, flatT3.BaseElectricityCost, flatT3.CornersSharpnessPercent, true, true, flatT3.Costs,
                flatT3.ConstructionDurationPerProduct, flatT3.Graphics));
            // Linking it as tier 3's next tier is what the skip test later finds in NextTier, in
            // place of the mod's own conveyor.
            flatT3.SetNextTier(otherT4, true);
        }
    }

    public class LogisticsTests
    {
        /// <summary>
        /// There are four sizes in each of three families; the port count depends only on size (4,
        /// 10, 12, 12) and the port shape only on family.
        /// </summary>
        private static readonly (StaticEntityProto.ID Id, int Ports, Proto.ID Shape)[] s_balancers =
        {
            (ModIds.Balancers.SmallFlatBalancer, 4, Ids.IoPortShapes.FlatConveyor),
            (ModIds.Balancers.MediumFlatBalancer, 10, Ids.IoPortShapes.FlatConveyor),
            (ModIds.Balancers.LargeFlatBalancer, 12, Ids.IoPortShapes.FlatConveyor),
            (ModIds.Balancers.LongFlatBalancer, 12, Ids.IoPortShapes.FlatConveyor),
            (ModIds.Balancers.SmallUShapeBalancer, 4, Ids.IoPortShapes.LooseMaterialConveyor),
            (ModIds.Balancers.MediumUShapeBalancer, 10, Ids.IoPortShapes.LooseMaterialConveyor),
            (ModIds.Balancers.LargeUShapeBalancer, 12, Ids.IoPortShapes.LooseMaterialConveyor),
            (ModIds.Balancers.LongUShapeBalancer, 12, Ids.IoPortShapes.LooseMaterialConveyor),
            (ModIds.Balancers.SmallPipeBalancer, 4, Ids.IoPortShapes.Pipe),
            (ModIds.Balancers.MediumPipeBalancer, 10, Ids.IoPortShapes.Pipe),
            (ModIds.Balancers.LargePipeBalancer, 12, Ids.IoPortShapes.Pipe),
            (ModIds.Balancers.LongPipeBalancer, 12, Ids.IoPortShapes.Pipe),
        };

        [Fact]
        public void Tier4_conveyors_are_built_from_tier3_which_upgrades_into_them()
        {
            var db = TestHost.Start().ProtosDb;
            // Tier 4 takes 1.5 times the tier-3 power cost, rounded up: a tier-3 value of 7 would
            // give 10.5 and so 11 kW.
            var expectedPower = new Electricity((int)Math.Ceiling(Costs.Transports.ConveyorT3ElectricityPer100.Value * 1.5));
            foreach (var (t3Id, t4Id) in new[] { (Ids.Transports.FlatConveyorT3, ModIds.Transports.FlatConveyorT4),
                (Ids.Transports.LooseMaterialConveyorT3, ModIds.Transports.LooseMaterialConveyorT4) })
            {
                var t3 = db.GetOrThrow<TransportProto>(t3Id);
                var t4 = db.GetOrThrow<TransportProto>(t4Id);

                Assert.Equal(3.Quantity(), t4.MaxQuantityPerTransportedProduct);
                Assert.Equal(0.58.Tiles(), t4.TransportedProductsSpacing);
                // In this host 2.9 tiles per second becomes 0.29 tiles per tick, since
                // FromTilesPerSecond divides by 10 ticks.
                Assert.Equal(RelTile1f.FromTilesPerSecond(2.9), t4.SpeedPerTick);
                Assert.Equal(expectedPower, t4.BaseElectricityCost);
                Assert.Equal(t3.SurfaceRelativeHeight, t4.SurfaceRelativeHeight);
                Assert.Equal(t3.ZStepLength, t4.ZStepLength);
                Assert.Equal(t3.MaxPillarSupportRadius, t4.MaxPillarSupportRadius);
                Assert.Equal(t3.CornersSharpnessPercent, t4.CornersSharpnessPercent);
                Assert.Same(t3.PortsShape, t4.PortsShape);
                Assert.Equal(t3.Graphics.CrossSectionRadius, t4.Graphics.CrossSectionRadius);
                Assert.Equal(t3.Graphics.ToolbarCategories.Select(c => c.Id), t4.Graphics.ToolbarCategories.Select(c => c.Id));
                // Each tier-3 conveyor must upgrade into the matching tier-4 one, flat into flat
                // and loose into loose.
                Assert.Same(t4, t3.NextTier.Value);
            }
            Assert.Equal("Flat Conveyor IV", db.GetOrThrow<TransportProto>(ModIds.Transports.FlatConveyorT4).Strings.Name.TranslatedString);
        }

        [Fact]
        public void Tier4_conveyors_are_skipped_when_another_mod_already_added_a_tier4()
        {
            var db = TestHost.Start(false, typeof(OtherTier4Mod).Assembly).ProtosDb;

            Assert.False(db.TryGetProto(ModIds.Transports.FlatConveyorT4, out TransportProto _));
            Assert.False(db.TryGetProto(ModIds.Transports.LooseMaterialConveyorT4, out TransportProto _));
            Assert.False(db.TryGetProto(ModIds.Research.ConveyorBeltsT4, out Proto _));
            Assert.Equal("OtherFlatConveyorT4", db.GetOrThrow<TransportProto>(Ids.Transports.FlatConveyorT3).NextTier.Value.Id.Value);
            // GetOrThrow throws for a missing balancer and so fails Assert.All, which means all
            // twelve balancers must exist even when the conveyors are skipped.
            Assert.All(s_balancers, balancer => db.GetOrThrow<ZipperProto>(balancer.Id));
        }

        [Fact]
        public void Twelve_balancers_have_their_ports_in_their_familys_shape_and_take_20_kW()
        {
            var db = TestHost.Start().ProtosDb;
            foreach (var (id, ports, shape) in s_balancers)
            {
                var balancer = db.GetOrThrow<ZipperProto>(id);

                Assert.Equal(ports, balancer.Layout.Ports.Length);
                Assert.All(balancer.Layout.Ports, port => Assert.Equal(shape, port.Shape.Id));
                // Counting the distinct names against the port count catches two ports that share
                // a name.
                Assert.Equal(ports, balancer.Layout.Ports.Select(port => port.Name).Distinct().Count());
                Assert.Equal(20.Kw(), balancer.ElectricityConsumed);
                Assert.NotEmpty(balancer.Costs.Products);
            }
            Assert.Equal("Long U-shape Balancer", db.GetOrThrow<ZipperProto>(ModIds.Balancers.LongUShapeBalancer).Strings.Name.TranslatedString);
        }

        [Fact]
        public void With_costs_disabled_balancers_take_no_power_and_cost_nothing()
        {
            // With costs disabled, each balancer must draw no power and list no build products.
            var db = TestHost.Start(disableAllProtoCosts: true).ProtosDb;
            foreach (var balancer in s_balancers.Select(b => db.GetOrThrow<ZipperProto>(b.Id)))
            {
                Assert.Equal(Electricity.Zero, balancer.ElectricityConsumed);
                Assert.Empty(balancer.Costs.Products);
            }
        }
    }
}
