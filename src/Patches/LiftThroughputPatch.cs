/*
 * Replaces how lifts set their buffer size and timing, and keeps shipments from overfilling that
 * buffer. The prefix on recomputeBufferSizeAndDelay picks a speed step from the slowest connected
 * port, scales animation speed and delay by that step, sets MaxBufferSize from the result and
 * skips the game's own method. The SendAsMuchAs prefix trims any shipment headed into a lift to
 * the space left in the lift's buffer. It passes the trimmed amount through Harmony state, and the
 * postfix adds it back onto the method's returned quantity.
 */
using HarmonyLib;
using Mafi;
using Mafi.Core.Factory.Lifts;
using Mafi.Core.Ports.Io;
using Mafi.Core.Entities;
using IndustrialExpansion.Extensions;
using System.Linq;


namespace IndustrialExpansion.Patches {
    [HarmonyPatch]
    [HarmonyPatchCategory("LiftThroughputPatch")]
    public static class LiftThroughputPatch {
        //Adjust lift speed and capacity
        [HarmonyPatch(typeof(Lift), "recomputeBufferSizeAndDelay")]
        [HarmonyPrefix]
        public static bool RecomputeBufferSizeAndDelayPrefix(Lift __instance, LiftProto ___m_proto,
            ref Percent ___m_animationSpeed,
            ref Duration ___m_delay) {
            // Starts at the maximum and keeps the minimum over connected ports, so the slowest
            // connected port sets the pace.
            var newMaxThroughput = PartialQuantity.MaxValue;
            foreach (var port in __instance.Ports) {
                if (port.IsConnected) {
                    newMaxThroughput = newMaxThroughput.Min(port.GetMaxThroughputPerTick());
                }
            }

            // With no connected port the start value stays untouched; treating that as zero
            // selects the slowest step.
            if (newMaxThroughput == PartialQuantity.MaxValue) {
                newMaxThroughput = PartialQuantity.Zero;
            }

            // Compute anim speed multiplier...
            int animSpeedMult;
            // Thresholds are per tick. Example: a port at 1.0 per tick fails the 0.2 and 0.6
            // checks and passes the 1.5 check, giving step 3.
            if (newMaxThroughput.Value < 0.2.ToFix32()) {
                animSpeedMult = 1; // 200 p/m
            }
            else if (newMaxThroughput.Value < 0.6.ToFix32()) {
                animSpeedMult = 2; // 600 p/m
            }
            else if (newMaxThroughput.Value < 1.5.ToFix32()) {
                animSpeedMult = 3; // 1800 p/m
            }
            else if (newMaxThroughput.Value < 2.5.ToFix32()) {
                animSpeedMult = 4;// 3000 p/m
            }
            else {
                animSpeedMult = 5;// 3600p/m
            }

            ___m_animationSpeed = Percent.Hundred * animSpeedMult;
            // A lift that goes down plays its animation in reverse.
            if (___m_proto.HeightDelta.IsNegative) {
                ___m_animationSpeed = -___m_animationSpeed;
            }

            // The delay shrinks with the step: at step 3, the base-plus-height delay is divided by
            // 3.
            ___m_delay = (Lift.DELAY_BASE + Lift.DELAY_PER_HEIGHT * ___m_proto.HeightDelta.Value.Abs()) / animSpeedMult;

            //computes max buffer size
            var maxThroughput = newMaxThroughput.Value.Min(3.0.ToFix32());
            // The buffer holds one delay's worth of throughput; throughput is capped at 3.0 per
            // tick and rounded up after scaling.
            var newMaxBufferSize = new Quantity(___m_delay.Ticks * maxThroughput.ScaledBy(Lift.BUFFER_SCALE).ToIntCeiled());
            __instance.SetPrivateProperty<Quantity>("MaxBufferSize", newMaxBufferSize);

            // Returning false makes Harmony skip the original method.
            return false;
        }

        //Adjust the lift's capacity so it doesn't randomly decide to go faster
        [HarmonyPatch(typeof(IoPortData), nameof(IoPortData.SendAsMuchAs), new[] { typeof(ProductQuantity) })]
        [HarmonyPrefix]
        public static void SendAsMuchAsPrefix(IoPortData __instance, ref ProductQuantity pq, out Quantity __state) {
            __state = Quantity.Zero;
            if (!__instance.ConnectedTo.HasValue) return;
            if (__instance.ConnectedTo.Value is not Lift destination) return;


            // Example: a buffer with max 10 holding 7, offered 5, sends 3 and keeps 2 in state; a
            // full buffer sends nothing and keeps all 5.
            var remainingCapacity = destination.MaxBufferSize - destination.QuantityInOutputBuffer;
            if (remainingCapacity.Value <= 0) {
                __state = pq.Quantity;
                pq = pq.WithNewQuantity(Quantity.Zero);
            } else if (pq.Quantity > remainingCapacity) {
                __state = pq.Quantity - remainingCapacity;
                pq = pq.WithNewQuantity(remainingCapacity);
            }
        }

        [HarmonyPatch(typeof(IoPortData), nameof(IoPortData.SendAsMuchAs), new[] { typeof(ProductQuantity) })]
        [HarmonyPostfix]
        public static void SendAsMuchAsPostfix(Quantity __state, ref Quantity __result) {
            // A zero state means the prefix left the shipment alone, so the result stays
            // unchanged.
            if (__state.IsPositive) {
                __result += __state;
            }
        }
    }
}
