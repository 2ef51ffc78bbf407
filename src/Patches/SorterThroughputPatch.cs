/*
 * Replaces how sorters set their delay and buffer size, and keeps shipments into a sorter within
 * that buffer. The recompute prefix takes the fastest connected port, maps it to one of five
 * delays, sizes MaxBufferSize from the delay and the capped throughput, and skips the original
 * method. The SendAsMuchAs prefix and postfix limit a shipment to the sorter's free space and add
 * the held-back amount onto the returned quantity.
 */
using HarmonyLib;
using Mafi;
using Mafi.Core.Factory.Sorters;
using Mafi.Core.Ports.Io;
using Mafi.Core.Entities;
using System.Linq;
using IndustrialExpansion.Extensions;


namespace IndustrialExpansion.Patches {
    [HarmonyPatch]
    [HarmonyPatchCategory("SorterThroughputPatch")]
    public static class SorterThroughputPatch {
        //Adjust sorter speed and capacity
        [HarmonyPatch(typeof(Sorter), "recomputeBufferSizeAndDelay")]
        [HarmonyPrefix]
        public static bool RecomputeBufferSizeAndDelayPrefix(Sorter __instance,
            ref Duration ___m_delay) {
            // Starts at zero and keeps the maximum, so the fastest connected port decides; with
            // none connected it stays zero and gets the longest delay.
            var newMaxThroughput = PartialQuantity.Zero;
            foreach (var port in __instance.Ports) {
                if (port.IsConnected) {
                    newMaxThroughput = newMaxThroughput.Max(port.GetMaxThroughputPerTick());
                }
            }


            // Compute delay multiplier...
            if (newMaxThroughput.Value <= 0.5.ToFix32()) {
                // The checks use <=, so exactly 0.5 per tick still maps to the longest delay.
                ___m_delay = Sorter.MAX_DELAY; // 60/m
            }
            else if (newMaxThroughput.Value <= 1.0.ToFix32()) {
                ___m_delay = Sorter.MEDIUM_DELAY; // 120/m
            }
            else if (newMaxThroughput.Value <= 2.0.ToFix32()) {
                ___m_delay = Sorter.MIN_DELAY; // 240/m
            }
            else if (newMaxThroughput.Value <= 3.0.ToFix32()) {
                // Above the range of MIN_DELAY, fixed tick counts give the two fastest steps.
                ___m_delay = 3.Ticks(); // 360/m
            }
            else {
                ___m_delay = 2.Ticks(); // 600/m
            }

            //computes max buffer size
            var maxThroughput = newMaxThroughput.Value.Min(3.0.ToFix32());
            // Example: at 2.5 per tick the delay is 3 ticks, and the buffer is 3 times the scaled
            // 2.5, rounded up; any input above 3.0 is capped at 3.0.
            var newMaxBufferSize = new Quantity(___m_delay.Ticks * maxThroughput.ScaledBy(Sorter.BUFFER_SCALE).ToIntCeiled());
            __instance.SetPrivateProperty<Quantity>("MaxBufferSize", newMaxBufferSize);

            return false;
        }

        //Adjust the sorters's capacity so it doesn't randomly decide to go faster
        [HarmonyPatch(typeof(IoPortData), nameof(IoPortData.SendAsMuchAs), new[] { typeof(ProductQuantity) })]
        [HarmonyPrefix]
        public static void SendAsMuchAsPrefix(IoPortData __instance, ref ProductQuantity pq, out Quantity __state) {
            __state = Quantity.Zero;
            if (!__instance.ConnectedTo.HasValue) return;
            if (__instance.ConnectedTo.Value is not Sorter destination) return;


            // Free space is the maximum minus what is already queued in the output buffer;
            // trimming then works as it does for lifts.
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
            if (__state.IsPositive) {
                __result += __state;
            }
        }
    }
}
