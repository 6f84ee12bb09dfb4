/*
 * Builds a coin mesh from a shape's 8 by 8 outline, with textured quads for the faces of each
 * filled cell, and sets the reflective flags of a finished mesh.
 */
using Coinage.Classes;
using Coinage.Classes.Enums;
using Coinage.Database.Entities;
using Vintagestory.API.Client;

namespace Coinage.Util
{
    internal static class MeshUtils
    {
        private const float Thickness = 1 / 16f;

        /// <summary>
        /// A coin of the shape's outline in the XY plane, centred in the unit block: a front and a
        /// back face for each filled cell and, with thickness, a face for each edge of the outline.
        /// With scale, a small shape is half and a medium one three quarters of the full size.
        /// </summary>
        public static void TesselateCoinShape(TesselationMetaData meta, CoinShape shape, out MeshData mesh, bool includeThickness, bool scale)
        {
            // The texture id is the source's "metal" texture, or 0 when the source has none.
            mesh = new MeshData { TextureId = meta.TexSource["metal"]?.atlasTextureId ?? 0 };
            // Cell size is 0.5/8 = 0.0625 for small, 0.09375 for medium and 0.125 for large or
            // unscaled; origin centres the grid, so a small coin spans 0.25 to 0.75.
            float cell = (scale ? shape.Size switch { CoinSize.Small => 0.5f, CoinSize.Medium => 0.75f, _ => 1f } : 1f) / CoinShape.GridSize;
            float origin = 0.5f - cell * CoinShape.GridSize / 2;
            float front = 0.5f + Thickness / 2;
            float back = 0.5f - Thickness / 2;

            for (int y = 0; y < CoinShape.GridSize; y++)
            {
                for (int x = 0; x < CoinShape.GridSize; x++)
                {
                    if (!shape.IsFilled(x, y))
                        continue;
                    float x0 = origin + x * cell;
                    float x1 = x0 + cell;
                    // Row 0 is the top, so unscaled row 0 spans y 0.875 to 1; the UVs ignore
                    // scale, and each cell takes its own 1/8 tile of the texture.
                    float y1 = 1 - origin - y * cell;
                    float y0 = y1 - cell;
                    float u0 = (float)x / CoinShape.GridSize;
                    float v0 = (float)y / CoinShape.GridSize;
                    float u1 = u0 + 1f / CoinShape.GridSize;
                    float v1 = v0 + 1f / CoinShape.GridSize;

                    AddQuad(mesh, (x0, y0, front), (x1, y0, front), (x1, y1, front), (x0, y1, front), u0, v0, u1, v1);
                    // The back face lists its corners mirrored, so its triangles wind the other
                    // way and face -Z.
                    AddQuad(mesh, (x1, y0, back), (x0, y0, back), (x0, y1, back), (x1, y1, back), u0, v0, u1, v1);
                    if (!includeThickness)
                        continue;

                    // An edge face goes only where the neighbour is empty or off the grid, so two
                    // filled cells that touch get no face between them; row y - 1 lies above, so
                    // its face is on y1.
                    if (!shape.IsFilled(x - 1, y))
                        AddQuad(mesh, (x0, y0, back), (x0, y0, front), (x0, y1, front), (x0, y1, back), u0, v0, u1, v1);
                    if (!shape.IsFilled(x + 1, y))
                        AddQuad(mesh, (x1, y0, front), (x1, y0, back), (x1, y1, back), (x1, y1, front), u0, v0, u1, v1);
                    if (!shape.IsFilled(x, y - 1))
                        AddQuad(mesh, (x0, y1, front), (x1, y1, front), (x1, y1, back), (x0, y1, back), u0, v0, u1, v1);
                    if (!shape.IsFilled(x, y + 1))
                        AddQuad(mesh, (x0, y0, back), (x1, y0, back), (x1, y0, front), (x0, y0, front), u0, v0, u1, v1);
                }
            }
        }

        private static void AddQuad(MeshData mesh, (float X, float Y, float Z) a, (float X, float Y, float Z) b, (float X, float Y, float Z) c, (float X, float Y, float Z) d, float u0, float v0, float u1, float v1)
        {
            // Indices count from the vertices already in the mesh; corners 0,1,2 and 0,2,3 form
            // the quad's two triangles.
            int first = mesh.VerticesCount;
            mesh.AddVertex(a.X, a.Y, a.Z, u0, v1);
            mesh.AddVertex(b.X, b.Y, b.Z, u1, v1);
            mesh.AddVertex(c.X, c.Y, c.Z, u1, v0);
            mesh.AddVertex(d.X, d.Y, d.Z, u0, v0);
            foreach (int corner in new[] { 0, 1, 2, 0, 2, 3 })
                mesh.AddIndex(first + corner);
        }

        /// <summary>
        /// Sets the reflective mode of every vertex.
        /// </summary>
        public static void MakeMeshShiny(MeshData mesh, EnumReflectiveMode mode)
        {
            // The mode's bits are cleared and then set, so any earlier mode is replaced and the
            // other flag bits stay.
            for (int i = 0; i < mesh.VerticesCount; i++)
                mesh.Flags[i] = (mesh.Flags[i] & ~MeshData.ReflectiveMask) | ((int)mode << MeshData.ReflectiveBitPos);
        }
    }
}
