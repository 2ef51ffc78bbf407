/*
 * Adds a medium retaining wall prototype and slots it between the base game's straight wall 1 and
 * straight wall 4 in the upgrade chain. The description is formatted with RETAINED_HEIGHT_TILES
 * and stored as already-localized text. CreateWallLayout builds a two-tile-long wall layout whose
 * centre vertex row must be buildable. Costs reuse the base RetainingWall2 template. Both base
 * walls must be registered first, because they are fetched with GetOrThrow.
 */
using System;
using Mafi;
using Mafi.Base;
using Mafi.Base.Prototypes;
using Mafi.Base.Prototypes.Buildings;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Entities.Static.Layout;
using Mafi.Core.Prototypes;
using Mafi.Core.Mods;
using Mafi.Localization;

namespace IndustrialExpansion.Data
{
    internal class RetainingWallData : IModData
    {
        /// <summary>
        /// In this file it only fills the {0} placeholder in the description text; the layout built
        /// here does not read it.
        /// </summary>
        public const int RETAINED_HEIGHT_TILES = 5;

        public void RegisterData(ProtoRegistrator registrator)
        {
            Log.Info("[IndustrialExpansion] RetainingWallData: Registering extra retaining wall data");
            RegisterRetainingWallMedium(registrator);
        }

        private void RegisterRetainingWallMedium(ProtoRegistrator registrator)
        {
            var protosDb = registrator.PrototypesDb;
            var retainingWallStraight1 = protosDb.GetOrThrow<RetainingWallProto>(Ids.Buildings.RetainingWallStraight1);
            var retainingWallStraight4 = protosDb.GetOrThrow<RetainingWallProto>(Ids.Buildings.RetainingWallStraight4);
            var toolbarCategories = registrator.GetCategoriesProtos(new Proto.ID[] { IdsCore.ToolbarCategories.Terraforming });

            var translationDescriptionStr = Loc.Str1(
                   ModIds.Buildings.RetainingWallMedium.Value + "__desc",
                    "Prevents terrain from collapsing. Walls can be placed below the surface to prevent terrain collapse during mining, or above terrain to aid with dumping operations. The placement elevation is adjustable. Walls will collapse if they hold more than {0} units of height or if they are overfilled.",
                    "description of retaining wall");
            // Formats the template with 5, giving "...more than 5 units of height...". The result
            // is wrapped as an already-localized string under the key with "_formatted" appended.
            var translationDescriptionFormatted = LocalizationManager.CreateAlreadyLocalizedStr(ModIds.Buildings.RetainingWallMedium.Value + "_formatted",
                                      translationDescriptionStr.Format(RETAINED_HEIGHT_TILES.ToString()).Value);


            // Builds a wall two tiles long with a collapse threshold of 1. The middle vertex row
            // is marked '#' so that the validator adds the Buildable constraint to it.
            var layout = CreateWallLayout(registrator, 2, 1, new string[]
            {
                    "...",
                    "###",
                    "..."
            });

            var costs = Mafi.Base.Costs.Buildings.RetainingWall2.MapToEntityCosts(registrator);

            RetainingWallProto retainingWallMedium = protosDb.Add(new RetainingWallProto(ModIds.Buildings.RetainingWallMedium,
                Proto.CreateStrFromLocalized(ModIds.Buildings.RetainingWallMedium,
                Loc.Str(
                    ModIds.Buildings.RetainingWallMedium.Value + "__name",
                    "Retaining wall (medium)",
                    "name of retaining wall"),
                translationDescriptionFormatted),
            layout,
            costs,
            new LayoutEntityProto.Gfx(
                "Assets/Terrain/RetainingWall_4M/RetainingWall_4M.prefab",
                iconPath: "Assets/Terrain/RetainingWall_4M/RetainingWall_4M.png",
                showInBuildingsMenu: true,
                toolbarCategories: toolbarCategories)));

            // Inserts the medium wall into the upgrade chain, giving straight 1 → medium →
            // straight 4. This has to run after Add so that both links point at a registered
            // prototype.
            retainingWallStraight1.SetNextTierIndirect(retainingWallMedium, true);
            retainingWallMedium.SetNextTierIndirect(retainingWallStraight4, true);
            Log.Info("[IndustrialExpansion] RetainingWallData: Retaining Wall Medium prototype registered");
        }

        /// <summary>
        /// Parses a layout with two identical rows of repeated "(W)" tokens, each token being one
        /// wall tile. For length 2 each row is "(W)(W)". The validator adds the Buildable
        /// constraint only to vertices marked '#' in retainingVerticesLayout and leaves all other
        /// vertices unchanged.
        /// </summary>
        private EntityLayout CreateWallLayout(ProtoRegistrator registrator, int wallLengthTiles, int collapseThreshold,
                               string[] retainingVerticesLayout)
        {
            string retainedWallRows = "(W)".RepeatString(wallLengthTiles);
            IEntityLayoutParser layoutParser = registrator.LayoutParser;
            CustomLayoutToken[] tokens = new CustomLayoutToken[1]
            {
              new CustomLayoutToken("(W)", (c, h) => new LayoutTokenSpec(-6, 1, LayoutTileConstraint.Ground | LayoutTileConstraint.Offshore, null, -5, 0))
            };
            Func<TerrainVertexRel, char, TerrainVertexRel> validator = (v, c) => c != '#' ? v : v.WithExtraConstraint(LayoutTileConstraint.Buildable);
            EntityLayoutParams layoutParams = new EntityLayoutParams(null, tokens, false, null, retainingVerticesLayout, validator, null, collapseThreshold);

            string[] layout = new string[2]
            {
              retainedWallRows,
              retainedWallRows
            };
            return layoutParser.ParseLayoutOrThrow(layoutParams, layout);
        }
    }
}
