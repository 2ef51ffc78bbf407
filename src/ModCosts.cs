/*
 * Holds fixed build costs as static readonly templates, which are created once when the class is
 * first used: steel for the tier-4 conveyors and all balancers, and steel plus concrete slabs for
 * the cargo ship dry dock.
 */
using Mafi.Base;
using Mafi.Core.Entities.Static;

namespace IndustrialExpansion
{
    /// <summary>
    /// Cost templates of the mod's buildings, by product id and quantity. Bigger balancers cost
    /// more.
    /// </summary>
    public static class ModCosts
    {
        // Tier 4 conveyors
        public static readonly EntityCostsTpl FlatConveyorT4 = new EntityCostsTpl((Ids.Products.Steel, 3));
        /// <summary>
        /// Loose-material tier-4 conveyors cost the same 3 steel as flat ones.
        /// </summary>
        public static readonly EntityCostsTpl LooseMaterialConveyorT4 = new EntityCostsTpl((Ids.Products.Steel, 3));

        // Balancers
        public static readonly EntityCostsTpl SmallFlatBalancer = new EntityCostsTpl((Ids.Products.Steel, 4));
        /// <summary>
        /// Each balancer family (flat, U-shape, pipe) follows the same steel ladder: small 4,
        /// medium 8, large 12, long 10.
        /// </summary>
        public static readonly EntityCostsTpl MediumFlatBalancer = new EntityCostsTpl((Ids.Products.Steel, 8));
        public static readonly EntityCostsTpl LargeFlatBalancer = new EntityCostsTpl((Ids.Products.Steel, 12));
        /// <summary>
        /// The long variant costs 10 steel, which is between medium (8) and large (12), not above
        /// large.
        /// </summary>
        public static readonly EntityCostsTpl LongFlatBalancer = new EntityCostsTpl((Ids.Products.Steel, 10));
        public static readonly EntityCostsTpl SmallUShapeBalancer = new EntityCostsTpl((Ids.Products.Steel, 4));
        public static readonly EntityCostsTpl MediumUShapeBalancer = new EntityCostsTpl((Ids.Products.Steel, 8));
        public static readonly EntityCostsTpl LargeUShapeBalancer = new EntityCostsTpl((Ids.Products.Steel, 12));
        public static readonly EntityCostsTpl LongUShapeBalancer = new EntityCostsTpl((Ids.Products.Steel, 10));
        public static readonly EntityCostsTpl SmallPipeBalancer = new EntityCostsTpl((Ids.Products.Steel, 4));
        public static readonly EntityCostsTpl MediumPipeBalancer = new EntityCostsTpl((Ids.Products.Steel, 8));
        public static readonly EntityCostsTpl LargePipeBalancer = new EntityCostsTpl((Ids.Products.Steel, 12));
        public static readonly EntityCostsTpl LongPipeBalancer = new EntityCostsTpl((Ids.Products.Steel, 10));

        // Machines
        public static readonly EntityCostsTpl CargoShipDryDock = new EntityCostsTpl((Ids.Products.Steel, 200), (Ids.Products.ConcreteSlab, 150));
    }
}
