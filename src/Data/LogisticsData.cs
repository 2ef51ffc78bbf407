/*
 * Registers this mod's logistics prototypes in the game's prototype database. RegisterData first
 * adds tier-4 flat and U-shape conveyors, unless the ExtraTransports check reports that they
 * already exist. It then registers twelve balancers: four sizes each for the flat, U-shape and
 * pipe port shapes. Each tier-4 conveyor copies most settings and graphics from the matching
 * tier-3 prototype and is then linked as that tier's next tier. Every balancer starts from one of
 * four shared layout templates whose '?' placeholders SetPortChar fills in before parsing. The
 * base tier-3 conveyors and port shapes must already be in the database, because each is fetched
 * with GetOrThrow.
 */
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Factory.Zippers;
using Mafi.Core.Ports.Io;
using Mafi.Core.Prototypes;
using Mafi.Core.Mods;
using Mafi.Localization;

namespace IndustrialExpansion.Data
{
    internal class LogisticsData : IModData
    {
        public void RegisterData(ProtoRegistrator registrator)
        {
            Log.Info("[IndustrialExpansion] LogisticsData: Registering extra logistics data");
            // When the check returns true, neither tier-4 conveyor is created and the tier-3
            // conveyors keep whatever next tier they already had. Balancer registration below runs
            // either way.
            if (!ExtraTransportsCompat.ExtraTransportsHasTier4Conveyors(registrator))
            {
                RegisterFlatConveyorT4(registrator);
                RegisterLooseMaterialConveyorT4(registrator);
            }
            else
            {
                Log.Info("[IndustrialExpansion] ExtraTransports Tier 4 Conveyor Prototype exist, skipping Industrial Expansion Tier 4 Conveyor");
            }

            // All four flat balancers share one port-shape lookup. GetOrThrow throws if the shape
            // is missing, which stops every later registration in this method.
            var flatPortShape = registrator.PrototypesDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.FlatConveyor);
            // The small variant of each family reuses a base-game mini-zipper connector prefab
            // from Assets/Base. The medium, large and long variants use prefabs shipped under
            // Assets/Logistics.
            RegisterBalancer(registrator, ModIds.Balancers.SmallFlatBalancer, "Small Flat Balancer", flatPortShape, ModCosts.SmallFlatBalancer, smallbalancerlayout,
                "Assets/Base/MiniZippers/ConnectorFlat.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Small_FlatBalancer.png"), Ids.ToolbarCategories.Transports_Flat);
            RegisterBalancer(registrator, ModIds.Balancers.LargeFlatBalancer, "Large Flat Balancer", flatPortShape, ModCosts.LargeFlatBalancer, largebalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Large_FlatBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Large_FlatBalancer.png"), Ids.ToolbarCategories.Transports_Flat);
            RegisterBalancer(registrator, ModIds.Balancers.MediumFlatBalancer, "Medium Flat Balancer", flatPortShape, ModCosts.MediumFlatBalancer, mediumbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Medium_FlatBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Medium_FlatBalancer.png"), Ids.ToolbarCategories.Transports_Flat);
            RegisterBalancer(registrator, ModIds.Balancers.LongFlatBalancer, "Long Flat Balancer", flatPortShape, ModCosts.LongFlatBalancer, longbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Long_FlatBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Long_FlatBalancer.png"), Ids.ToolbarCategories.Transports_Flat);

            // The U-shape family pairs the loose-material port shape with the Transports_Loose
            // toolbar category, so the layout's port characters match the conveyors they connect
            // to.
            var uShapePortShape = registrator.PrototypesDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.LooseMaterialConveyor);
            RegisterBalancer(registrator, ModIds.Balancers.SmallUShapeBalancer, "Small U-shape Balancer", uShapePortShape, ModCosts.SmallUShapeBalancer, smallbalancerlayout,
                "Assets/Base/MiniZippers/ConnectorUShape.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Small_UShapeBalancer.png"), Ids.ToolbarCategories.Transports_Loose);
            RegisterBalancer(registrator, ModIds.Balancers.LargeUShapeBalancer, "Large U-shape Balancer", uShapePortShape, ModCosts.LargeUShapeBalancer, largebalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Large_UShapeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Large_UShapeBalancer.png"), Ids.ToolbarCategories.Transports_Loose);
            RegisterBalancer(registrator, ModIds.Balancers.MediumUShapeBalancer, "Medium U-shape Balancer", uShapePortShape, ModCosts.MediumUShapeBalancer, mediumbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Medium_UShapeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Medium_UShapeBalancer.png"), Ids.ToolbarCategories.Transports_Loose);
            RegisterBalancer(registrator, ModIds.Balancers.LongUShapeBalancer, "Long U-shape Balancer", uShapePortShape, ModCosts.LongUShapeBalancer, longbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Long_UShapeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Long_UShapeBalancer.png"), Ids.ToolbarCategories.Transports_Loose);

            // The pipe family uses the Pipe port shape and sits in the Transports_Fluid toolbar
            // category.
            var pipePortShape = registrator.PrototypesDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.Pipe);
            RegisterBalancer(registrator, ModIds.Balancers.SmallPipeBalancer, "Small Pipe Balancer", pipePortShape, ModCosts.SmallPipeBalancer, smallbalancerlayout,
                "Assets/Base/MiniZippers/ConnectorFluid.Prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Small_PipeBalancer.png"), Ids.ToolbarCategories.Transports_Fluid);
            RegisterBalancer(registrator, ModIds.Balancers.LargePipeBalancer, "Large Pipe Balancer", pipePortShape, ModCosts.LargePipeBalancer, largebalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Large_PipeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Large_PipeBalancer.png"), Ids.ToolbarCategories.Transports_Fluid);
            RegisterBalancer(registrator, ModIds.Balancers.MediumPipeBalancer, "Medium Pipe Balancer", pipePortShape, ModCosts.MediumPipeBalancer, mediumbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Medium_PipeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Medium_PipeBalancer.png"), Ids.ToolbarCategories.Transports_Fluid);
            RegisterBalancer(registrator, ModIds.Balancers.LongPipeBalancer, "Long Pipe Balancer", pipePortShape, ModCosts.LongPipeBalancer, longbalancerlayout,
                "Assets/Logistics/Balancers/Prefabs/Long_PipeBalancer.prefab", Option<string>.Some("Assets/Logistics/Balancers/Icons/Long_PipeBalancer.png"), Ids.ToolbarCategories.Transports_Fluid);
        }

        /// <summary>
        /// Builds a tier-4 flat conveyor from the tier-3 prototype. It then registers the conveyor
        /// and makes it the upgrade target of tier 3. Both the tier-3 prototype and the flat port
        /// shape must already be registered.
        /// </summary>
        private void RegisterFlatConveyorT4(ProtoRegistrator registrator)
        {
            // Turns the cost template into entity costs through the registrator, so global cost
            // settings are applied in the same way as for base prototypes.
            var flatConveyorT4Costs = ModCosts.FlatConveyorT4.MapToEntityCosts(registrator);
            var protosDb = registrator.PrototypesDb;
            var flatConveyorT3 = protosDb.GetOrThrow<TransportProto>(Ids.Transports.FlatConveyorT3);
            var portShape = protosDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.FlatConveyor);
            var categories = registrator.GetCategoriesProtos(new Proto.ID[] { Ids.ToolbarCategories.Transports_Flat });

            // The localization key is the prototype id value plus "__name". The third argument is
            // a translator note and is not shown to players.
            var translationStr = Loc.Str(ModIds.Transports.FlatConveyorT4.Value + "__name",
                "Flat Conveyor IV",
                "unit product conveyor belt");
            var translationDescriptionStr = Loc.Str(ModIds.Transports.FlatConveyorT4.Value + "__desc",
                "Transports unit or packaged products. Can carry multiple product types at the same time.",
                "description of flat conveyor belt");

            // Most arguments are copied from tier 3 so that height, pillars, burial, corners and
            // mixing behave the same. The quantity, tile length and speed arguments are set here
            // as literals.
            var flatConveyorT4 = new TransportProto(
                ModIds.Transports.FlatConveyorT4,
                Proto.CreateStrFromLocalized(ModIds.Transports.FlatConveyorT4, translationStr, translationDescriptionStr),
                flatConveyorT3.SurfaceRelativeHeight,
                3.Quantity(),
                0.58.Tiles(),
                RelTile1f.FromTilesPerSecond(2.9),
                flatConveyorT3.ZStepLength,
                flatConveyorT3.NeedsPillarsAtGround,
                flatConveyorT3.CanBeBuried,
                flatConveyorT3.TileSurfaceWhenOnGround,
                flatConveyorT3.MaxPillarSupportRadius,
                portShape,
                new Electricity((Mafi.Base.Costs.Transports.ConveyorT3ElectricityPer100.Value * 1.5f).ToFix32().ToIntCeiled()),
                flatConveyorT3.CornersSharpnessPercent,
                flatConveyorT3.AllowMixedProducts,
                flatConveyorT3.IsBuildable,
                flatConveyorT4Costs,
                flatConveyorT3.ConstructionDurationPerProduct,
                CreateFlatConveyorT4Gfx(flatConveyorT3, categories));

            // The prototype is added before SetNextTier so that tier 3 links to a prototype that
            // is already in the database.
            protosDb.Add(flatConveyorT4);
            flatConveyorT3.SetNextTier(flatConveyorT4, true);
            Log.Info("[IndustrialExpansion] LogisticsData: Flat Conveyor IV prototype registered");
        }

        /// <summary>
        /// Follows the same steps as the flat tier-4 conveyor, using the loose-material tier-3
        /// prototype, port shape, toolbar category and cost template.
        /// </summary>
        private void RegisterLooseMaterialConveyorT4(ProtoRegistrator registrator)
        {
            var uShapeConveyorT4Costs = ModCosts.LooseMaterialConveyorT4.MapToEntityCosts(registrator);
            var protosDb = registrator.PrototypesDb;
            var uShapeConveyorT3 = protosDb.GetOrThrow<TransportProto>(Ids.Transports.LooseMaterialConveyorT3);
            var portShape = protosDb.GetOrThrow<IoPortShapeProto>(Ids.IoPortShapes.LooseMaterialConveyor);
            var categories = registrator.GetCategoriesProtos(new Proto.ID[] { Ids.ToolbarCategories.Transports_Loose });

            var translationStr = Loc.Str(ModIds.Transports.LooseMaterialConveyorT4.Value + "__name",
                "U-shape Conveyor IV",
                "loose material conveyor belt");
            var translationDescriptionStr = Loc.Str(ModIds.Transports.LooseMaterialConveyorT4.Value + "__desc",
                "Transports bulk materials. Can carry multiple product types at the same time.",
                "description of u-shaped conveyor belt");

            var uShapedConveyorT4 = new TransportProto(
                ModIds.Transports.LooseMaterialConveyorT4,
                Proto.CreateStrFromLocalized(ModIds.Transports.LooseMaterialConveyorT4, translationStr, translationDescriptionStr),
                uShapeConveyorT3.SurfaceRelativeHeight,
                3.Quantity(),
                0.58.Tiles(),
                RelTile1f.FromTilesPerSecond(2.9),
                uShapeConveyorT3.ZStepLength,
                uShapeConveyorT3.NeedsPillarsAtGround,
                uShapeConveyorT3.CanBeBuried,
                uShapeConveyorT3.TileSurfaceWhenOnGround,
                uShapeConveyorT3.MaxPillarSupportRadius,
                portShape,
                new Electricity((Mafi.Base.Costs.Transports.ConveyorT3ElectricityPer100.Value * 1.5f).ToFix32().ToIntCeiled()),
                uShapeConveyorT3.CornersSharpnessPercent,
                uShapeConveyorT3.AllowMixedProducts,
                uShapeConveyorT3.IsBuildable,
                uShapeConveyorT4Costs,
                uShapeConveyorT3.ConstructionDurationPerProduct,
                CreateLooseMaterialConveyorT4Gfx(uShapeConveyorT3, categories));

            protosDb.Add(uShapedConveyorT4);
            // After this call, upgrading a tier-3 U-shape conveyor offers tier 4.
            uShapeConveyorT3.SetNextTier(uShapedConveyorT4, true);
            Log.Info("[IndustrialExpansion] LogisticsData: U-shape Conveyor IV prototype registered");
        }

        /// <summary>
        /// Copies every graphics setting from the source prototype except the belt material, the
        /// icon, the toolbar categories and the menu flag. It creates a new
        /// TransportInstancedRenderingData instead of reusing the source's instance.
        /// </summary>
        private TransportProto.Gfx CreateFlatConveyorT4Gfx(TransportProto source, ImmutableArray<ToolbarEntryData> categories)
        {
            return new TransportProto.Gfx(source.Graphics.CrossSectionLods, source.Graphics.RenderProducts,
                "Assets/Logistics/Conveyors/Tier 4/Materials/FlatConveyorT4.mat", source.Graphics.TransportUvLength,
                source.Graphics.RenderTransportedProducts, source.Graphics.SoundOnBuildPrefabPath,
                source.Graphics.FlowIndicator, source.Graphics.VerticalConnectorPrefabPath, source.Graphics.PillarAttachments,
                source.Graphics.UvShiftY, new TransportProto.Gfx.TransportInstancedRenderingData(),
                source.Graphics.CrossSectionRadius, source.Graphics.CrossSectionScale,
                source.Graphics.UsePerProductColoring, Option<string>.Some(
                    "Assets/Logistics/Conveyors/Tier 4/Icons/FlatConveyorT4.png"), showInBuildingsMenu: true,
                maxRenderedLod: source.Graphics.MaxRenderedLod, toolbarCategories: categories);
        }

        /// <summary>
        /// Works like CreateFlatConveyorT4Gfx but uses the loose-material tier-4 material and icon.
        /// All other graphics come from the given source prototype.
        /// </summary>
        private TransportProto.Gfx CreateLooseMaterialConveyorT4Gfx(TransportProto source, ImmutableArray<ToolbarEntryData> categories)
        {
            return new TransportProto.Gfx(source.Graphics.CrossSectionLods, source.Graphics.RenderProducts,
                "Assets/Logistics/Conveyors/Tier 4/Materials/LooseMaterialConveyorT4.mat",
                source.Graphics.TransportUvLength, source.Graphics.RenderTransportedProducts,
                source.Graphics.SoundOnBuildPrefabPath, source.Graphics.FlowIndicator, source.Graphics.VerticalConnectorPrefabPath,
                source.Graphics.PillarAttachments, source.Graphics.UvShiftY, new TransportProto.Gfx.TransportInstancedRenderingData(),
                source.Graphics.CrossSectionRadius, source.Graphics.CrossSectionScale, source.Graphics.UsePerProductColoring, Option<string>
                    .Some("Assets/Logistics/Conveyors/Tier 4/Icons/LooseMaterialConveyorT4.png"), showInBuildingsMenu: true,
                maxRenderedLod: source.Graphics.MaxRenderedLod, toolbarCategories: categories);
        }

        /// <summary>
        /// Each string is one row of the layout grid. Every '?' marks a port position and is
        /// replaced with the port shape's layout character by SetPortChar. These arrays are shared
        /// by all three port-shape families. The small layout has one "|1|" tile with one port on
        /// each of its four sides.
        /// </summary>
        private static readonly string[] smallbalancerlayout =
        {
            "   ?C+   ",
            "?D+|1|?B+",
            "   ?A+   "
        };
        /// <summary>
        /// Three "|1|" tiles across and two rows deep, with ten ports: three on top, three on the
        /// bottom and two on each side.
        /// </summary>
        private static readonly string[] mediumbalancerlayout =
        {
            "   ?A+?B+?C+   ",
            "?G+|1||1||1|?I+",
            "?H+|1||1||1|?J+",
            "   ?D+?E+?F+   "
        };
        /// <summary>
        /// Three by three "|1|" tiles with twelve ports, three on each edge.
        /// </summary>
        private static readonly string[] largebalancerlayout =
        {
            "   ?J+?K+?L+   ",
            "?G+|1||1||1|?C+",
            "?H+|1||1||1|?D+",
            "?I+|1||1||1|?E+",
            "   ?A+?B+?F+   "
        };
        /// <summary>
        /// Two tiles across and four rows deep. The twelve ports are two on the top and bottom
        /// edges and four on each long side.
        /// </summary>
        private static readonly string[] longbalancerlayout =
        {
            "   ?K+?L+   ",
            "?H+|1||1|?A+",
            "?G+|1||1|?B+",
            "?F+|1||1|?C+",
            "?E+|1||1|?D+",
            "   ?J+?I+   "
        };

        /// <summary>
        /// Creates and registers one balancer (zipper) prototype. It resolves a port shape into a
        /// layout template, parses the layout, maps the costs and toolbar category, and adds the
        /// prototype to the database. The layout parser, cost mapping and category lookup all come
        /// from the registrator.
        /// </summary>
        private void RegisterBalancer(
            ProtoRegistrator registrator,
            StaticEntityProto.ID id,
            string name,
            IoPortShapeProto portShape,
            EntityCostsTpl costs,
            string[] layoutRows,
            string prefabPath,
            Option<string> iconPath,
            Proto.ID toolbarCategory)
        {
            var db = registrator.PrototypesDb;
            // Every balancer gets the same description and translator note; only the id and
            // display name differ.
            var descr = Proto.CreateStr(id, name,
                "Distributes products between connected conveyor belts or pipes, with optional prioritization.",
                "machine that allows splitting and merging of transports");
            // When DisableAllProtoCosts is set, the balancer uses no electricity; otherwise it
            // draws 20 kW.
            var energyCost = registrator.DisableAllProtoCosts ? Electricity.Zero : 20.Kw();

            // Defines a custom "|0|" token. Its spec starts at 0, uses the parser-supplied height
            // h and has the UsingPillar tile constraint.
            CustomLayoutToken[] tokens = new CustomLayoutToken[]{
                new CustomLayoutToken("|0|", (p, h) => new LayoutTokenSpec(0, h, LayoutTileConstraint.UsingPillar, null, 0, 0))
            };
            // The height range's upper bound is one less than the maximum transport pillar height.
            ThicknessIRange heightRange = new ThicknessIRange(0, TransportPillarProto.MAX_PILLAR_HEIGHT.Value - 1);

            var layoutParams = new EntityLayoutParams(null, tokens, true, heightConstraint: heightRange);

            // Substitution must happen before parsing, because the parser has to see the real port
            // character at each '?' position.
            string[] shapedRows = SetPortChar(portShape.LayoutChar, layoutRows);
            // Throws if the substituted rows do not form a valid layout under these parameters.
            // That would stop the rest of RegisterData.
            var layout = registrator.LayoutParser.ParseLayoutOrThrow(layoutParams, shapedRows);
            var toolbarCategories = registrator.GetCategoriesProtos(new Proto.ID[]{toolbarCategory});

            // Costs are mapped through the registrator here, so the same cost template could be
            // reused with different global cost settings.
            var zipper = new ZipperProto(
                id,
                descr,
                layout,
                costs.MapToEntityCosts(registrator),
                energyCost,
                true,
                new LayoutEntityProto.Gfx(prefabPath, default(RelTile3f),
                iconPath, ColorRgba.White, true, null,
                toolbarCategories, true, false, null, null, default(ImmutableArray<string>), null, 5));
            db.Add(zipper);
            // Logs only the prototype id value, once for each balancer added.
            Log.Info("[IndustrialExpansion] LogisticsData: "+id.Value);
        }

        /// <summary>
        /// Returns a new array in which every '?' in each row is replaced by portChar, so the
        /// shared static templates stay unchanged for later calls. For example, with 'X',
        /// "?D+|1|?B+" becomes "XD+|1|XB+". An empty input gives an empty array.
        /// </summary>
        internal static string[] SetPortChar(char portChar, string[] rows)
        {
            string[] rowsOut = new string[rows.Length];

            for (int i = 0; i < rows.Length; i++)
            {
                rowsOut[i] = rows[i].Replace('?', portChar);
            }
            return rowsOut;
        }
    }
}
