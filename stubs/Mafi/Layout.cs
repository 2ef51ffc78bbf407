// Stand-in for the game: entity layouts and the parser that reads them from rows of text.
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Collections;
using Mafi.Collections.ImmutableCollections;
using Mafi.Core.Ports.Io;
using Mafi.Core.Prototypes;

namespace Mafi.Core.Entities.Static.Layout
{
    /// <summary>
    /// Turns rows of three-character tokens into an EntityLayout. EntityLayoutParser looks up port
    /// shapes by their layout char in the db, so shapes must be registered before a layout is
    /// parsed. Retaining vertices, when given, must form a grid one larger than the widest row and
    /// the row count. Each vertex is passed through the optional validator.
    /// </summary>
    [Flags]
    public enum LayoutTileConstraint
    {
        None = 0,
        Ground = 1,
        Offshore = 2,
        UsingPillar = 4,
        Buildable = 8,
    }

    public readonly record struct LayoutTokenSpec(int HeightFrom, int HeightTo, LayoutTileConstraint Constraint,
        int? TerrainHeight, int? MinTerrainHeight, int? MaxTerrainHeight);

    /// <summary>A three-character token of the layout, made into a tile by its spec.</summary>
    public class CustomLayoutToken
    {
        public CustomLayoutToken(string token, Func<EntityLayoutParams, int, LayoutTokenSpec> spec)
        {
            Token = token;
            Spec = spec;
        }

        public string Token { get; }
        public Func<EntityLayoutParams, int, LayoutTokenSpec> Spec { get; }
    }

    public readonly record struct TerrainVertexRel(Vector2i Position, LayoutTileConstraint Constraint)
    {
        public TerrainVertexRel WithExtraConstraint(LayoutTileConstraint constraint) => this with { Constraint = Constraint | constraint };
    }

    /// <summary>Parameters that the stand-in does not use are named by position.</summary>
    public class EntityLayoutParams
    {
        public EntityLayoutParams(object unused1 = null, IEnumerable<CustomLayoutToken> customTokens = null, bool unused3 = false,
            object unused4 = null, string[] retainingVerticesLayout = null, Func<TerrainVertexRel, char, TerrainVertexRel> vertexValidator = null,
            object unused7 = null, int? collapseThreshold = null, ThicknessIRange? heightConstraint = null)
        {
            CustomTokens = customTokens?.ToArray() ?? Array.Empty<CustomLayoutToken>();
            RetainingVerticesLayout = retainingVerticesLayout;
            VertexValidator = vertexValidator;
            CollapseThreshold = collapseThreshold;
            HeightConstraint = heightConstraint;
        }

        public CustomLayoutToken[] CustomTokens { get; }
        public string[] RetainingVerticesLayout { get; }
        public Func<TerrainVertexRel, char, TerrainVertexRel> VertexValidator { get; }
        public int? CollapseThreshold { get; }
        public ThicknessIRange? HeightConstraint { get; }
    }

    public record LayoutTile(Vector2i Position, LayoutTokenSpec Spec);

    public record LayoutPort(char Name, IoPortShapeProto Shape, Vector2i Position);

    public record EntityLayout(ImmutableArray<LayoutTile> Tiles, ImmutableArray<LayoutPort> Ports,
        ImmutableArray<TerrainVertexRel> RetainingVertices, int? CollapseThreshold, ThicknessIRange? HeightConstraint);

    public interface IEntityLayoutParser
    {
        EntityLayout ParseLayoutOrThrow(EntityLayoutParams layoutParams, params string[] rows);
    }

    /// <summary>
    /// Reads each row in tokens of three characters: "   " is empty, "|n|" is a tile of height n, a
    /// custom token is made by its spec, and "&lt;shape char&gt;&lt;name&gt;&lt;marker&gt;" is a port of the
    /// registered port shape with that layout char.
    /// </summary>
    public class EntityLayoutParser : IEntityLayoutParser
    {
        private readonly ProtosDb m_protosDb;

        public EntityLayoutParser(ProtosDb protosDb) { m_protosDb = protosDb; }

        public EntityLayout ParseLayoutOrThrow(EntityLayoutParams layoutParams, params string[] rows)
        {
            Dictionary<char, IoPortShapeProto> shapes = m_protosDb.All.OfType<IoPortShapeProto>().ToDictionary(shape => shape.LayoutChar);
            var tiles = new Lyst<LayoutTile>();
            var ports = new Lyst<LayoutPort>();
            int width = 0;
            for (int y = 0; y < rows.Length; y++)
            {
                if (rows[y].Length % 3 != 0)
                {
                    throw new FormatException($"Layout row '{rows[y]}' is not made of three-character tokens.");
                }
                width = Math.Max(width, rows[y].Length / 3);
                for (int x = 0; x < rows[y].Length / 3; x++)
                {
                    string token = rows[y].Substring(3 * x, 3);
                    var position = new Vector2i(x, y);
                    int height = char.IsDigit(token[1]) ? token[1] - '0' : 1;
                    CustomLayoutToken custom = layoutParams.CustomTokens.FirstOrDefault(t => t.Token == token);
                    if (custom != null)
                    {
                        tiles.Add(new LayoutTile(position, custom.Spec(layoutParams, height)));
                    }
                    else if (token[0] == '|' && token[2] == '|' && char.IsDigit(token[1]))
                    {
                        tiles.Add(new LayoutTile(position, new LayoutTokenSpec(0, height, LayoutTileConstraint.None, null, null, null)));
                    }
                    else if (shapes.TryGetValue(token[0], out IoPortShapeProto shape))
                    {
                        if (ports.Any(port => port.Name == token[1]))
                        {
                            throw new FormatException($"Layout has two ports named '{token[1]}'.");
                        }
                        ports.Add(new LayoutPort(token[1], shape, position));
                    }
                    else if (token != "   ")
                    {
                        throw new FormatException($"Unknown layout token '{token}' at ({x}, {y}).");
                    }
                }
            }
            return new EntityLayout(tiles.ToImmutableArray(), ports.ToImmutableArray(), parseVertices(layoutParams, width, rows.Length),
                layoutParams.CollapseThreshold, layoutParams.HeightConstraint);
        }

        /// <summary>Vertices sit at the tile corners, so their rows are one larger than the tiles in each direction.</summary>
        private static ImmutableArray<TerrainVertexRel> parseVertices(EntityLayoutParams layoutParams, int width, int height)
        {
            string[] rows = layoutParams.RetainingVerticesLayout;
            if (rows == null)
            {
                return ImmutableArray<TerrainVertexRel>.Empty;
            }
            if (rows.Length != height + 1 || rows.Any(row => row.Length != width + 1))
            {
                throw new FormatException($"Retaining vertices must be {width + 1}x{height + 1} for a layout of {width}x{height} tiles.");
            }
            var vertices = new Lyst<TerrainVertexRel>();
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    var vertex = new TerrainVertexRel(new Vector2i(x, y), LayoutTileConstraint.None);
                    vertices.Add(layoutParams.VertexValidator?.Invoke(vertex, rows[y][x]) ?? vertex);
                }
            }
            return vertices.ToImmutableArray();
        }
    }
}
