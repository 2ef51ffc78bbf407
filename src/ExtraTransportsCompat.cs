using Mafi.Base;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;

namespace IndustrialExpansion
{
    /// <summary>
    /// Compatibility with another mod that brings its own fourth conveyor tier.
    /// </summary>
    internal static class ExtraTransportsCompat
    {
        /// <summary>
        /// True when another mod has already put a next tier after the base game's tier-3 flat or
        /// U-shape conveyor.
        /// </summary>
        public static bool ExtraTransportsHasTier4Conveyors(ProtoRegistrator registrator)
        {
            ProtosDb protosDb = registrator.PrototypesDb;
            return protosDb.GetOrThrow<TransportProto>(Ids.Transports.FlatConveyorT3).NextTier.HasValue
                || protosDb.GetOrThrow<TransportProto>(Ids.Transports.LooseMaterialConveyorT3).NextTier.HasValue;
        }
    }
}
