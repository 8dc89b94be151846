using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CyroRix;
using Sce.PlayStation.Core;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Per-sprite draw state. DrawVertexPositions always holds four corners, rebuilt by
    /// CalculateFinalDrawCoordinates.
    /// </summary>
    public class MapobjectPresentator
    {
        public bool RenderingHasChanged = true;
        public List<MapobjectPresentator> DrawLayerRef;
        public object SilverlightPresentator;
        public object TextureRef;
        public object Tag;
        public float Width;
        public float Height;
        public float X;
        public float Y;
        public float Opacity = 1.0f;
        public float Scale = 1.0f;
        public float RotationAngle;
        public float RotationCenterX;
        public float RotationCenterY;
        public bool Visible;
        public bool Culled;
        public bool IsHighlighted;
        public System.Windows.Controls.Color HighlightedColor;
        public object Effect;
        public bool FlipX;
        public bool FlipY;
        public bool IsAtlas;
        public Vector3[] DrawVertexPositions = new Vector3[4];
        /// <summary>
        /// The defaults 0, 0, 1, 1 span the whole texture.
        /// </summary>
        public float TexCoordX = 0.0f;
        public float TexCoordY = 0.0f;
        public float TexCoordZ = 1.0f;
        public float TexCoordW = 1.0f;
        /// <summary>
        /// Opaque white, so by default the texture is drawn untinted.
        /// </summary>
        public System.Windows.Controls.Color Color = System.Windows.Controls.Color.FromArgb(255, 255, 255, 255);

        /// <summary>
        /// A sprite counts as on screen when at least one corner, shifted by the scroll offset,
        /// lies inside 0..screenWidth by 0..screenHeight, edges included.
        /// </summary>
        public bool IsInsideScreen(float screenWidth, float screenHeight, float transformedMapScrollingX,
            float transformedMapScrollingY)
        {
            for(int i = 0; i < DrawVertexPositions.Length; i ++)
            {
                if(
                    DrawVertexPositions[i].X + transformedMapScrollingX >= 0 &&
                    DrawVertexPositions[i].X + transformedMapScrollingX <= screenWidth &&
                    DrawVertexPositions[i].Y + transformedMapScrollingY >= 0 &&
                    DrawVertexPositions[i].Y + transformedMapScrollingY <= screenHeight
                  )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears RenderingHasChanged and rebuilds the four corners from the size, position, Scale
        /// and rotation.
        /// </summary>
        public void CalculateFinalDrawCoordinates(float totalScaleFActor, float screenWidth, float screenHeight)
        {
            RenderingHasChanged = false;

            // The quad starts centred on the origin. With Width 100, Height 50 and factor 2 the
            // corners are (-100,50), (-100,-50), (100,-50), (100,50).
            float widthSubtractor = -(Width / 2.0f) * totalScaleFActor;
            float heightSubtractor = -(Height / 2.0f) * totalScaleFActor;

            float adjustedWidth = Width * totalScaleFActor;
            float adjustedHeight = Height * totalScaleFActor;

            DrawVertexPositions[0] = new Vector3(widthSubtractor,
                                                 heightSubtractor + adjustedHeight,
                                                 0);
            DrawVertexPositions[1] = new Vector3(widthSubtractor,
                                                 heightSubtractor,
                                                 0);
            DrawVertexPositions[2] = new Vector3(widthSubtractor + adjustedWidth,
                                                 heightSubtractor,
                                                 0);
            DrawVertexPositions[3] = new Vector3(widthSubtractor + adjustedWidth,
                                                 heightSubtractor + adjustedHeight,
                                                 0);

            // Adding half the scaled size makes X and Y the left and top edges. In the example
            // above, X = 10 gives a centre at 10*2+100 = 120.
            float transformedX = X * totalScaleFActor + adjustedWidth / 2.0f;
            float transformedY = Y * totalScaleFActor + adjustedHeight / 2.0f;

            // RotationAngle is in degrees.
            float radians = CyroRix.Helper.ToRadians(RotationAngle);

            for(int i = 0; i < DrawVertexPositions.Length; i++)
            {
                // Scale shrinks or grows the quad about its centre. The rotation pivot below uses
                // the size before Scale.
                DrawVertexPositions[i].X *= Scale;
                DrawVertexPositions[i].Y *= Scale;

                // The pivot sits at widthSubtractor + adjustedWidth * RotationCenterX. A
                // RotationCenterX of 0 is the left edge, 0.5 the centre and 1 the right edge. The
                // same holds for Y.
                float preX = DrawVertexPositions[i].X - widthSubtractor - adjustedWidth * RotationCenterX;
                float preY = DrawVertexPositions[i].Y - heightSubtractor - adjustedHeight * RotationCenterY;

                // calculate rotation point
                float tempX = preX * (float)Math.Cos(radians) - preY * (float)Math.Sin(radians);
                float tempY = preX * (float)Math.Sin(radians) + preY * (float)Math.Cos(radians);
                DrawVertexPositions[i].X = tempX + widthSubtractor + adjustedWidth * RotationCenterX;
                DrawVertexPositions[i].Y = tempY + heightSubtractor + adjustedHeight * RotationCenterY;

                // Translation comes last, so rotation happens around the local pivot and not
                // around the world origin.
                DrawVertexPositions[i].X += transformedX;
                DrawVertexPositions[i].Y += transformedY;
            }
        }
    }
}
