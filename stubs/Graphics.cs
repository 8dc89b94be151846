// Stand-in for the PlayStation Mobile SDK (Sce.PlayStation.Core.Graphics). Nothing is rendered:
// drawing calls are accepted and draw nothing. Textures and shaders open their real files, and
// textures read their size with a PNG decoder.
using System;
using System.IO;
using StbImageSharp;

namespace Sce.PlayStation.Core.Graphics
{
    public enum VertexFormat { Float2, Float3, Float4 }
    public enum DrawMode { Triangles }
    public enum EnableMode { Blend, DepthTest, CullFace }
    public enum BlendFuncMode { Add }
    public enum BlendFuncFactor { SrcAlpha, OneMinusSrcAlpha }
    public enum PixelFormat { Rgba, Rgba4444 }
    public enum TextureWrapMode { Repeat, ClampToEdge }

    public struct ImageRect
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// The device screen: 960x544.
    /// </summary>
    public class GraphicsContext
    {
        public ImageRect GetViewport()
        {
            return new ImageRect { Width = 960, Height = 544 };
        }

        public void SetClearColor(float r, float g, float b, float a) { }
        public void Clear() { }
        public void Enable(EnableMode mode) { }
        public void Disable(EnableMode mode) { }
        public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor source, BlendFuncFactor destination) { }
        public void SwapBuffers() { }
        public void SetVertexBuffer(int index, VertexBuffer buffer) { }
        public void SetShaderProgram(ShaderProgram program) { }
        public void SetTexture(int index, Texture2D texture) { }
        public void DrawArrays(DrawMode mode, int first, int count) { }
    }

    /// <summary>
    /// Opens the file as given (a missing file throws FileNotFoundException) and decodes it to
    /// learn its size.
    /// </summary>
    public class Texture2D
    {
        public int Width { get; private set; }
        public int Height { get; private set; }

        public Texture2D(string path, bool mipmap, PixelFormat format)
        {
            using (Stream stream = File.OpenRead(path))
            {
                ImageResult image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                Width = image.Width;
                Height = image.Height;
            }
        }

        public void SetWrap(TextureWrapMode mode) { }
    }

    /// <summary>
    /// Opens its file (a missing file throws FileNotFoundException); compiles nothing.
    /// </summary>
    public class ShaderProgram
    {
        public ShaderProgram(string path)
        {
            File.OpenRead(path).Dispose();
        }

        public void SetUniformBinding(int index, string name) { }
        public void SetUniformValue(int index, float[] value) { }
    }

    public class VertexBuffer
    {
        public VertexBuffer(int vertexCount, int indexCount, params VertexFormat[] formats) { }

        public void SetIndices(ushort[] indices) { }
        public void SetVertices(int stream, Array vertices) { }
        public void SetVertices(int stream, Array vertices, int to, int from, int count) { }
    }
}
