/*
 * Batches textured quads for a frame into shared position, UV and colour arrays and draws them
 * from one vertex buffer with a precomputed index buffer. Callers write four vertices per quad
 * starting at batchedVertexCount, then call SubmitBatch to record the texture and shader for those
 * vertices; SubmitFogDraw instead records a draw from the caller's own vertex buffer. Each frame
 * must run BeginDraw, then the writes and submissions, then EndDraw, which uploads the arrays once
 * and issues one draw per recorded batch in submission order.
 */
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace DarkQuestVITA
{
    public class BatchedRenderer
    {
        /// <summary>
        /// 1500 quads = 6000 vertices, matching the 6000-entry arrays; the largest index, 5999,
        /// fits in a ushort.
        /// </summary>
        private const int MaxQuads = 1500;

        private VertexBuffer batchedVertexBuffer;
        private ushort[] batchedIndexBuffer = new ushort[MaxQuads * 6];

        /// <summary>
        /// Writing past 6000 vertices in one frame throws IndexOutOfRangeException.
        /// </summary>
        public Vector3[] batchedPositions = new Vector3[6000];
        public int batchedVertexCount = 0;
        public Vector4[] batchedColors = new Vector4[6000];
        public Vector2[] batchedUVs = new Vector2[6000];

        private List<BatchDraw> Batches = new List<BatchDraw>();

        /// <summary>
        /// HighlightColor stays the zero vector when the three-argument SubmitBatch is used, and
        /// VertexBuffer is non-null only for SubmitFogDraw entries.
        /// </summary>
        private struct BatchDraw
        {
            public int VertexCount;
            public Texture2D Texture;
            public ShaderProgram Shader;
            public VertexBuffer VertexBuffer;
            public Vector4 HighlightColor;
        }

        public BatchedRenderer()
        {
            ushort staticCounter = 0;
            // Each quad gets two triangles, (0,1,2) and (2,3,0) relative to its first vertex; e.g.
            // the third quad starts at vertex 8 and yields 8,9,10,10,11,8.
            for (int t = 0; t < batchedIndexBuffer.Length; t += 6)
            {
                batchedIndexBuffer[t] = staticCounter;
                batchedIndexBuffer[t + 1] = (ushort)(staticCounter + 1);
                batchedIndexBuffer[t + 2] = (ushort)(staticCounter + 2);
                batchedIndexBuffer[t + 3] = (ushort)(staticCounter + 2);
                batchedIndexBuffer[t + 4] = (ushort)(staticCounter + 3);
                batchedIndexBuffer[t + 5] = (ushort)(staticCounter);
                staticCounter += 4;
            }

            batchedVertexBuffer = new VertexBuffer(MaxQuads * 4, MaxQuads * 6, new VertexFormat[] { VertexFormat.Float3, VertexFormat.Float2, VertexFormat.Float4 });
            batchedVertexBuffer.SetIndices(batchedIndexBuffer);
        }

        public void SubmitBatch(int vertexCount, Texture2D texture, ShaderProgram shader)
        {
            Batches.Add(new BatchDraw { VertexCount = vertexCount, Texture = texture, Shader = shader });
            batchedVertexCount += vertexCount;
        }
        public void SubmitBatch(int vertexCount, Texture2D texture, ShaderProgram shader, Vector4 highlightColor)
        {
            Batches.Add(new BatchDraw { VertexCount = vertexCount, Texture = texture, Shader = shader, HighlightColor = highlightColor });
            batchedVertexCount += vertexCount;
        }
        /// <summary>
        /// Does not advance batchedVertexCount, so external draws take no space in the shared
        /// arrays.
        /// </summary>
        public void SubmitFogDraw(int vertexCount, Texture2D texture, ShaderProgram shader, VertexBuffer vertexBuffer)
        {
            Batches.Add(new BatchDraw { VertexCount = vertexCount, Texture = texture, Shader = shader, VertexBuffer = vertexBuffer });
        }

        public void BeginDraw()
        {
            // Resetting the count makes the next frame's quads overwrite the arrays from index 0.
            batchedVertexCount = 0;
            Batches.Clear();
        }

        public void EndDraw()
        {
            // Only the first batchedVertexCount vertices of each stream are uploaded.
            batchedVertexBuffer.SetVertices(0, batchedPositions, 0, 0, batchedVertexCount);
            batchedVertexBuffer.SetVertices(1, batchedUVs, 0, 0, batchedVertexCount);
            batchedVertexBuffer.SetVertices(2, batchedColors, 0, 0, batchedVertexCount);
            AppMain.graphics.SetVertexBuffer(0, batchedVertexBuffer);

            ShaderProgram lastProgram = null;
            int quadIndex = 0;
            for (int t = 0; t < Batches.Count; t++)
            {
                // The shader is rebound only when it changes between consecutive batches.
                if (lastProgram != Batches[t].Shader)
                {
                    AppMain.graphics.SetShaderProgram(Batches[t].Shader);
                    lastProgram = Batches[t].Shader;
                }
                AppMain.graphics.SetTexture(0, Batches[t].Texture);
                // Uniform 1 of the highlight shader is set for each batch from that batch's own
                // colour.
                if (Batches[t].Shader == XNAClient.Game1.quadRenderEffectHighlight)
                {
                    Batches[t].Shader.SetUniformValue(1, new float[] { Batches[t].HighlightColor.X, Batches[t].HighlightColor.Y, Batches[t].HighlightColor.Z, Batches[t].HighlightColor.W });
                }
                if (Batches[t].VertexBuffer != null)
                {
                    //  These come from an external batch.
                    Batches[t].Texture.SetWrap(TextureWrapMode.Repeat);

                    AppMain.graphics.SetVertexBuffer(0, Batches[t].VertexBuffer);
                    AppMain.graphics.DrawArrays(DrawMode.Triangles, 0, Batches[t].VertexCount);
                    // The shared buffer is rebound at once because later quad batches draw from
                    // it.
                    AppMain.graphics.SetVertexBuffer(0, batchedVertexBuffer);

                    Batches[t].Texture.SetWrap(TextureWrapMode.ClampToEdge);
                }
                else
                {
                    //  These are our quads.
                    AppMain.graphics.DrawArrays(DrawMode.Triangles, (quadIndex / 4) * 6, (Batches[t].VertexCount / 4) * 6);
                    // quadIndex counts vertices and is turned into an index offset above, e.g. a
                    // batch that follows 8 vertices (2 quads) starts at index 12.
                    quadIndex += Batches[t].VertexCount;
                }
            }
        }
    }
}
