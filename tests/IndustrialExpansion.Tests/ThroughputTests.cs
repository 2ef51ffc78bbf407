/*
 * Checks how lifts and sorters get their speed, delay and buffer size from the throughput of the
 * conveyors on their ports, and how much a send into them can deliver. Each test builds entities
 * through the shared host and connects tier-3 belts with a chosen per-tick throughput. It then
 * reads back the values the entity computed.
 */
using System;
using Mafi;
using Mafi.Base;
using Mafi.Core.Entities.Static;
using Mafi.Core.Factory.Lifts;
using Mafi.Core.Factory.Sorters;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Game;
using Mafi.Core.Ports.Io;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Xunit;

namespace IndustrialExpansion.Tests
{
    public class ThroughputTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test case, so each case starts its own
        /// host and no entities are shared between cases.
        /// </summary>
        private readonly GameHost m_host = TestHost.Start();

        private Lift CreateLift(int heightDelta)
        {
            // The ID includes the height delta, so lifts of different heights get different IDs,
            // such as "Lift3" and "Lift-2".
            var id = new StaticEntityProto.ID("Lift" + heightDelta);
            return (Lift)m_host.CreateEntity(new LiftProto(id, Proto.CreateStr(id, "Lift"), new ThicknessTilesI(heightDelta)));
        }

        private Sorter CreateSorter() => (Sorter)m_host.CreateEntity(new SorterProto(new StaticEntityProto.ID("Sorter"), default));

        /// <summary>Connects the port to a new tier-3 conveyor and returns the conveyor's port.</summary>
        private IoPortData ConnectBelt(IoPortData port, double throughputPerTick)
        {
            var belt = (Transport)m_host.CreateEntity(m_host.ProtosDb.GetOrThrow<TransportProto>(Ids.Transports.FlatConveyorT3));
            // The throughput is given to ConnectTo as the connection's per-tick quantity, and the
            // tests read how the entity reacts to it.
            port.ConnectTo(belt.Ports[0], new PartialQuantity(throughputPerTick.ToFix32()));
            // The belt's own port is returned so that a test can send products into the entity
            // from the belt or disconnect the belt.
            return belt.Ports[0];
        }

        private ProductQuantity Steel(int quantity) => m_host.ProtosDb.GetOrThrow<ProductProto>(Ids.Products.Steel).WithQuantity(quantity);

        [Theory]
        [InlineData(0.1, 1)]
        [InlineData(0.4, 2)]
        [InlineData(1.0, 3)]
        [InlineData(2.0, 4)]
        [InlineData(3.0, 5)]
        public void The_slowest_connected_port_sets_the_lifts_tier(double slowest, int tier)
        {
            Lift lift = CreateLift(3);
            // Port 0 gets a fast 4.0 belt, so the slower belt on port 1 is the minimum. For
            // example, 0.4 is expected to give tier 2.
            ConnectBelt(lift.Ports[0], 4.0);
            ConnectBelt(lift.Ports[1], slowest);

            // The expected delay is the base delay plus the per-height delay for height 3, divided
            // by the tier. Tier 2 halves it.
            Duration delay = (Lift.DELAY_BASE + Lift.DELAY_PER_HEIGHT * 3) / tier;
            Assert.Equal(Percent.Hundred * tier, lift.AnimationSpeed);
            Assert.Equal(delay, lift.Delay);
            // The expected buffer is the delay in ticks times the slowest throughput scaled by
            // BUFFER_SCALE and rounded up.
            Assert.Equal(delay.Ticks * slowest.ToFix32().ScaledBy(Lift.BUFFER_SCALE).ToIntCeiled(), lift.MaxBufferSize.Value);
        }

        [Fact]
        public void A_descending_lift_runs_backwards_and_an_unconnected_lift_gets_tier_1_and_no_buffer()
        {
            Lift descending = CreateLift(-2);
            ConnectBelt(descending.Ports[0], 1.0);
            Lift unconnected = CreateLift(2);
            // The belt is connected and then disconnected, so this lift has no connected port. It
            // is expected to fall back to tier 1 with an undivided delay and a zero buffer.
            ConnectBelt(unconnected.Ports[0], 1.0).Disconnect();

            // A descending lift on a 1.0 belt is expected at tier 3, with the animation speed
            // negated.
            Assert.Equal(-(Percent.Hundred * 3), descending.AnimationSpeed);
            Assert.Equal(Lift.DELAY_BASE + Lift.DELAY_PER_HEIGHT * 2, unconnected.Delay);
            Assert.Equal(Percent.Hundred, unconnected.AnimationSpeed);
            Assert.Equal(Quantity.Zero, unconnected.MaxBufferSize);
        }

        [Fact]
        public void A_send_into_a_lift_stops_at_its_free_space_and_a_full_lift_takes_nothing()
        {
            Lift lift = CreateLift(1);
            IoPortData belt = ConnectBelt(lift.Ports[0], 1.0);
            int maxBuffer = lift.MaxBufferSize.Value;

            // Sending 5 more than the free space returns 5, the quantity not taken, and the buffer
            // ends exactly full.
            Assert.Equal(5, belt.SendAsMuchAs(Steel(maxBuffer + 5)).Value);
            Assert.Equal(maxBuffer, lift.QuantityInOutputBuffer.Value);
            // A full buffer accepts none of the 3 sent, so all 3 come back.
            Assert.Equal(3, belt.SendAsMuchAs(Steel(3)).Value);
            Assert.Equal(maxBuffer, lift.QuantityInOutputBuffer.Value);
        }

        /// <summary>
        /// Each row pairs the fastest throughput with the expected delay. The 3.0 and 4.0 rows give
        /// explicit tick counts instead of named constants.
        /// </summary>
        public static TheoryData<double, Duration> SorterTiers => new TheoryData<double, Duration>
        {
            { 0.5, Sorter.MAX_DELAY },
            { 1.0, Sorter.MEDIUM_DELAY },
            { 2.0, Sorter.MIN_DELAY },
            { 3.0, 3.Ticks() },
            { 4.0, 2.Ticks() },
        };

        [Theory]
        [MemberData(nameof(SorterTiers))]
        public void The_fastest_connected_port_sets_the_sorters_delay(double fastest, Duration delay)
        {
            Sorter sorter = CreateSorter();
            // The 0.1 belt on port 0 makes port 1 the fastest connection.
            ConnectBelt(sorter.Ports[0], 0.1);
            ConnectBelt(sorter.Ports[1], fastest);

            Assert.Equal(delay, sorter.Delay);
            // Math.Min caps the throughput at 3.0, so a 4.0 belt expects a buffer of 2 ticks times
            // the scaled 3.0.
            Assert.Equal(delay.Ticks * Math.Min(fastest, 3.0).ToFix32().ScaledBy(Sorter.BUFFER_SCALE).ToIntCeiled(), sorter.MaxBufferSize.Value);
        }

        [Fact]
        public void An_unconnected_sorter_waits_the_longest_and_a_send_into_a_sorter_stops_at_its_free_space()
        {
            Assert.Equal(Sorter.MAX_DELAY, CreateSorter().Delay);

            Sorter sorter = CreateSorter();
            IoPortData belt = ConnectBelt(sorter.Ports[0], 2.0);
            // As with the lift, sending 4 more than the buffer holds returns 4 and fills the
            // buffer.
            Assert.Equal(4, belt.SendAsMuchAs(Steel(sorter.MaxBufferSize.Value + 4)).Value);
            Assert.Equal(sorter.MaxBufferSize, sorter.QuantityInOutputBuffer);
        }
    }
}
