/*
 * Builds a bitmap font by scanning a decoded image for glyph rectangles separated by magenta
 * pixels, then measures and draws StringBuilder text from that table. The constructor first finds
 * glyph rows by walking one column, then splits each row into glyph runs and assigns them to
 * character codes from 32 upward. MeasureString and DrawString share one advance rule, width times
 * CharacterWidthPercentSpaceFactor plus CharacterWidthFlatSpaceFactor, and one line height taken
 * from the space glyph. DrawString fills the renderer's shared batched vertex arrays and submits
 * them as one batch with the texture passed to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;

namespace XNAClient
{
  public struct VertexPositionColorTexture
  {
    public Color Color;
    public Vector3 Position;
    public Vector2 TextureCoordinate;

    public VertexPositionColorTexture(Vector3 p, Color color, Vector2 texture)
    {
      Position = p;
      Color = color;
      TextureCoordinate = texture;
    }
  }

  /// <summary>
  /// Channels are floats on a 0 to 255 scale, as White and the pixel copy in CustomFont show;
  /// DrawString divides them by 255 for the shader.
  /// </summary>
  public struct Color
  {
    public float A;
    public float R;
    public float G;
    public float B;

    public Color(float a, float r, float g, float b)
    {
      A = a;
      G = g;
      R = r;
      B = b;
    }

    public static Color White = new Color() { A = 255, R = 255, G = 255, B = 255 };
    public static Color Black = new Color() { A = 255, R = 0, G = 0, B = 0 };

    public static Color FromArgb(float a, float r, float g, float b)
    {
      return new Color() { A = a, R = r, G = g, B = b };
    }


  }

  // A CustomFont is a single Graphic texture with a lot of characters on it. 
  // This object keeps a small amount of data per character, namely the rectangle size on
  // the screen.  This can then be used to copy from the texture to the screen in
  // an easier fashion.

  public sealed class CustomFont
  {
    /// <summary>
    /// Texture sampled when drawing; its Width and Height turn the pixel rectangles into UVs.
    /// </summary>
    Texture2D Texture = null;
    /// <summary>
    /// Indexed by character code; entries below 32 stay null and codes 255 and up are out of range,
    /// so MeasureString and DrawString throw on such characters.
    /// </summary>
    CharacterSizeData[] CharacterSizes = new CharacterSizeData[255];

    public CustomFont(string fontTexture1, Texture2D renderFont)
    {
      // The image is read only to locate glyphs; UVs later divide by renderFont's size, so the
      // rectangles line up only if renderFont has the same dimensions as this image.
      Image image = new Image(fontTexture1);
      image.Decode();
      byte[] pixelBuffer = image.ToBuffer();
      int fullLength = image.Size.Width * image.Size.Height * 4; // 4 for A8R8G8B8 format

      Texture = renderFont;

      Color[] textureData = new Color[image.Size.Width * image.Size.Height];
      int index = 0;
      // Takes each 4-byte pixel as R, G, B, A in that order.
      for (int i = 0; i < fullLength; i += 4)
      {
        textureData[index].R = pixelBuffer[i];
        textureData[index].G = pixelBuffer[i + 1];
        textureData[index].B = pixelBuffer[i + 2];
        textureData[index].A = pixelBuffer[i + 3];
        index++;
      }

      bool isFirstPixelRow = true;
      bool isFirstPixelColumn = true;
      int startX = 0;
      int startY = 0;

      // trace left and top border to find out where the content starts..
      bool[] visited = new bool[image.Size.Width * image.Size.Height];
      int startLineX = 0;
      int startPixelY = 0;
      bool foundStartPixel = false;

      // Row-major scan for the first pixel that is not opaque magenta (255, 0, 255); its column,
      // startLineX, is the one the next pass walks to find glyph rows.
      for (int y = 0; y < image.Size.Height; y++)
      {
        for (int x = 0; x < image.Size.Width; x++)
        {
          var col = textureData[y * image.Size.Width + x];
          if (col.R == 255 && col.G == 0 && col.B == 255 && col.A == 255) continue;

          startLineX = x;
          startPixelY = y;
          foundStartPixel = true;
          break;
        }

        if (foundStartPixel)
        {
          break;
        }
      }

      // now we can start traversing the lines etc.
      List<CharacterLineData> AllLines = new List<CharacterLineData>();
      bool isFirstLine = true;
      int NewLineInsertIndex = 0;
      // Each run of non-magenta pixels down column startLineX is one glyph row: its first pixel
      // sets Top and the magenta pixel after it sets Bottom. Rows 2 to 11 followed by magenta at
      // 12 give Top 2, Bottom 12, Height 10. A row that runs to the bottom of the image keeps
      // Bottom and Height at 0.
      for (int y = 0; y < image.Size.Height; y++)
      {
        var col = textureData[y * image.Size.Width + startLineX];
        if (col.R == 255 && col.G == 0 && col.B == 255 && col.A == 255)
        {
          if (!isFirstLine)
          {
            AllLines[AllLines.Count - 1].Bottom = y;
            AllLines[AllLines.Count - 1].Height = AllLines[AllLines.Count - 1].Bottom - AllLines[AllLines.Count - 1].Top;
          }
          isFirstLine = true;
          continue;
        }

        if (isFirstLine)
        {
          AllLines.Add(new CharacterLineData() { Top = y, Bottom = 0, Height = 0 });
          NewLineInsertIndex++;
        }
        isFirstLine = false;
      }

      // and now finally split up the lines into individual characters..
      int index2 = ' ';
      for (int i = 0; i < AllLines.Count; i++)
      {
        int CountPerLine = 0;
        bool IsFirstChar = true;
        for (int x = 0; x < image.Size.Width; x++)
        {
          Color col = textureData[AllLines[i].Top * image.Size.Width + x];
          if (col.R == 255 && col.G == 0 && col.B == 255 && col.A == 255)
          {
            if (!IsFirstChar)
            {
              // CharacterSizeData is a class, so setting Right and Width here also updates the
              // same object already stored in CharacterSizes.
              var charSize2 = AllLines[i].CharactersPerLine[AllLines[i].CharactersPerLine.Count - 1];
              charSize2.Right = x;
              charSize2.Width = x - charSize2.Left;
            }
            IsFirstChar = true;
            continue;
          }

          if (IsFirstChar)
          {
            // Only the row's Top pixel line decides glyph boundaries, and each glyph takes its
            // row's Top, Bottom and Height.
            AllLines[i].CharactersPerLine.Add(new CharacterSizeData() { Left = x, Top = AllLines[i].Top, Bottom = AllLines[i].Bottom, Height = AllLines[i].Height });
            CharacterSizes[index2++] = AllLines[i].CharactersPerLine[AllLines[i].CharactersPerLine.Count - 1];
            CountPerLine++;
          }
          IsFirstChar = false;
        }
      }

      image.Dispose();
      image = null;
    }

    public float CharacterWidthFlatSpaceFactor = 0;
    public float CharacterWidthPercentSpaceFactor = 1;
    public float LineHeightFactor = 1;

    /// <summary>
    /// Moves the glyph's left edge by leftModifier and shrinks Width by the same amount while Right
    /// stays fixed; the shared table entry is changed in place.
    /// </summary>
    public void FixSizeLeft(char character, int leftModifier)
    {
      CharacterSizes[(int)character].Left += leftModifier;
      CharacterSizes[(int)character].Width -= leftModifier;
    }
    /// <summary>
    /// Moves Right and grows Width by leftModifier while Left stays fixed.
    /// </summary>
    public void FixSizeRight(char character, int leftModifier)
    {
      CharacterSizes[(int)character].Right += leftModifier;
      CharacterSizes[(int)character].Width += leftModifier;
    }
    /// <summary>
    /// Returns the widest line's summed advances and one space-glyph height per line; scale,
    /// extraWidth and extraHeight are not applied. With widths a=10, b=8, c=6, a space height of 20
    /// and default factors, the text a, b, line break, c measures 18 by 40.
    /// </summary>
    public DarkQuestSilverlight.Vector2 MeasureString(StringBuilder text)
    {
      DarkQuestSilverlight.Vector2 rv = new DarkQuestSilverlight.Vector2(0, 0);

      float lineSize = 0;
      float height = CharacterSizes[32].Height * LineHeightFactor; // space is always available and designed to be the biggest character height
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] == '\r')
        {
          // Do nothing, just the normal \n we want :)
          continue;
        }
        else if (text[i] == '\n')
        {
          height += CharacterSizes[32].Height * LineHeightFactor; // space is always available and designed to be the biggest character height
          if (rv.X < lineSize) rv.X = lineSize;
          lineSize = 0;
        }
        else
        {
          CharacterSizeData size = CharacterSizes[text[i]];

          lineSize += size.Width * CharacterWidthPercentSpaceFactor + CharacterWidthFlatSpaceFactor;
        }
      }

      if (rv.X < lineSize) rv.X = lineSize;
      rv.Y = height;

      return rv;
    }
    public void DrawString(StringBuilder text, float x, float y, Color color, float scale, float extraWidth, float extraHeight, ShaderProgram techniqueMaterial)
    {
      Vector4 UTEMP_Color = new Vector4(color.R / 255.0f, color.G / 255.0f, color.B / 255.0f, color.A / 255.0f);
      // Vertices are written from the renderer's current batchedVertexCount onward, four per
      // glyph, into its shared position, UV and color arrays.
      int vertexIndex = DarkQuestVITA.AppMain.Renderer.batchedVertexCount;
      float DrawOffsetX = 0;
      float DrawOffsetY = 0;
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] == '\r') // skip
        {
          continue;
        }
        else if (text[i] == '\n')
        {
          DrawOffsetY += CharacterSizes[32].Height * LineHeightFactor * scale;
          DrawOffsetX = 0;
        }
        else
        {
          CharacterSizeData size = CharacterSizes[text[i]];

          float characterX1 = (float)size.Left / (float)Texture.Width;
          float characterY1 = (float)size.Top / (float)Texture.Height;
          float characterX2 = (float)size.Right / (float)Texture.Width;
          float characterY2 = (float)size.Bottom / (float)Texture.Height;

          float offsetX1 = x + DrawOffsetX;
          float offsetY1 = y + DrawOffsetY;
          // extraWidth and extraHeight only enlarge the quad; the pen advance and the line step
          // ignore them.
          float offsetX2 = offsetX1 + (size.Width + extraWidth) * scale;
          float offsetY2 = offsetY1 + (size.Height + extraHeight) * scale;

          // upper left
          DarkQuestVITA.AppMain.Renderer.batchedUVs[vertexIndex] = new Sce.PlayStation.Core.Vector2(characterX1, characterY2);
          // characterY2 + (characterY1 - characterY2) equals characterY1, so the UV corners run
          // bottom-left, top-left, top-right, bottom-right, matching the order of the positions
          // below.
          DarkQuestVITA.AppMain.Renderer.batchedUVs[vertexIndex + 1] = new Sce.PlayStation.Core.Vector2(characterX1, characterY2 + (characterY1 - characterY2));
          DarkQuestVITA.AppMain.Renderer.batchedUVs[vertexIndex + 2] = new Sce.PlayStation.Core.Vector2(characterX2, characterY2 + (characterY1 - characterY2));
          DarkQuestVITA.AppMain.Renderer.batchedUVs[vertexIndex + 3] = new Sce.PlayStation.Core.Vector2(characterX2, characterY2);

          DarkQuestVITA.AppMain.Renderer.batchedPositions[vertexIndex] = new Sce.PlayStation.Core.Vector3(offsetX1, offsetY2, 0);
          DarkQuestVITA.AppMain.Renderer.batchedPositions[vertexIndex + 1] = new Sce.PlayStation.Core.Vector3(offsetX1, offsetY1, 0);
          DarkQuestVITA.AppMain.Renderer.batchedPositions[vertexIndex + 2] = new Sce.PlayStation.Core.Vector3(offsetX2, offsetY1, 0);
          DarkQuestVITA.AppMain.Renderer.batchedPositions[vertexIndex + 3] = new Sce.PlayStation.Core.Vector3(offsetX2, offsetY2, 0);

          DarkQuestVITA.AppMain.Renderer.batchedColors[vertexIndex] = UTEMP_Color;
          DarkQuestVITA.AppMain.Renderer.batchedColors[vertexIndex + 1] = UTEMP_Color;
          DarkQuestVITA.AppMain.Renderer.batchedColors[vertexIndex + 2] = UTEMP_Color;
          DarkQuestVITA.AppMain.Renderer.batchedColors[vertexIndex + 3] = UTEMP_Color;

          // Same advance rule as MeasureString, here multiplied by scale.
          DrawOffsetX += (size.Width * CharacterWidthPercentSpaceFactor + CharacterWidthFlatSpaceFactor) * scale;

          vertexIndex += 4;
        }
      }

      // dc is four times the number of glyphs drawn; text with no glyphs, such as only line
      // breaks, submits nothing.
      int dc = vertexIndex - DarkQuestVITA.AppMain.Renderer.batchedVertexCount;

      // submit a single batch at the end
      if (dc > 0)
      {
        DarkQuestVITA.AppMain.Renderer.SubmitBatch(vertexIndex - DarkQuestVITA.AppMain.Renderer.batchedVertexCount, Texture, techniqueMaterial, UTEMP_Color);
      }
    }

    /// <summary>
    /// Pixel rectangle of one glyph in the font image.
    /// </summary>
    class CharacterSizeData
    {
      public int Left;
      public int Top;
      public int Bottom;
      public int Right;
      public int Width;
      public int Height;
    }

    class CharacterLineData
    {
      public int Top;
      public int Bottom;
      public int Height;
      public List<CharacterSizeData> CharactersPerLine = new List<CharacterSizeData>();
    }
  }
}
