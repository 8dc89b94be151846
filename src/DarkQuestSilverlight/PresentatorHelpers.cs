/*
 * Loads and caches images and text runs for the UI, and tests whether grid cells and map objects
 * fall on screen. LoadTexture and LoadBitmap share TextureCache, keyed by the exact path string
 * given, and both turn that path into a content file name the same way. The LoadImage overloads
 * wrap LoadBitmap and skip reloading when the element already shows that path. The on-screen
 * helpers convert grid positions to pixels with the AppConstants grid sizes plus scrolling, then
 * apply scale and Application.Current.ScaleFactor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.Compression;
using Sce.PlayStation.Core.Graphics;

namespace DarkQuestSilverlight
{
    public static class PresentatorHelpers
    {
        /// <summary>
        /// These are shared brush instances, so changing one affects every element that uses it.
        /// </summary>
        public static SolidColorBrush OrangeHighlight = new SolidColorBrush(Color.FromArgb(255, 255, 230, 0));
        public static SolidColorBrush White = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        public static SolidColorBrush Gray = new SolidColorBrush(Color.FromArgb(255, 128, 128, 128));


        /// <summary>
        /// Appends a Run that takes its font weight and family from textblock but has its own color
        /// and size. The Run is returned so callers can change it later.
        /// </summary>
        public static Run AddInline(TextBlock textblock, string text, Brush brush, float fontSize)
        {
            Run run = new Run() { Text = text, Foreground = brush, FontWeight = textblock.FontWeight, FontSize = fontSize, FontFamily = textblock.FontFamily };

            textblock.Inlines.Add(run);

            return run;
        }
        /// <summary>
        /// Builds "Name the Class" from the MapObject template; for example, Name "Rook" and Class
        /// "Knight" give "Rook the Knight". A missing value becomes an empty string in the
        /// concatenation.
        /// </summary>
        public static string ResolveFullnameFromId(string id)
        {
            XmlData xmlMapObject = AppData.Templates.FindTemplate("MapObject", id);

            return xmlMapObject.GetValue("Name") + " the " + xmlMapObject.GetValue("Class");
        }
        /// <summary>
        /// Uses the text block's own font size.
        /// </summary>
        public static Run AddInline(TextBlock textblock, string text, Brush brush)
        {
            return AddInline(textblock, text, brush, (float)textblock.FontSize);
        }

        public static void BuyNow()
        {
        }


        /// <summary>
        /// Entries are added by LoadTexture and LoadBitmap and looked up by the exact path string,
        /// so two spellings of one file are cached twice.
        /// </summary>
        public static Dictionary<string, Texture2D> TextureCache = new Dictionary<string, Texture2D>();


        /// <summary>
        /// Returns the cached texture, or loads and caches it. The file name drops the first 11
        /// characters of path, turns '/' into '\' and adds the content folder prefix, so
        /// xxxxxxxxxxximages/hero.png becomes \Application\Content\images\hero.png. Any exception,
        /// including a path shorter than 11 characters, returns null and caches nothing.
        /// </summary>
        public static object LoadTexture(string path)
        {
            Texture2D texture;

            try
            {
                if (TextureCache.TryGetValue(path, out texture) == false)
                {
                    string filename = @"\Application\Content\"+path.Substring(11).Replace('/', '\\');

                    texture = DarkQuestVITA.AppMain.LoadAsyncTexture(filename);

                    TextureCache.Add(path, texture);
                }

                return texture;
            }
            catch (Exception)
            {
            }

            return null;
        }
        /// <summary>
        /// Preloads every non-null image path of the map object into TextureCache; the returned
        /// textures are discarded.
        /// </summary>
        public static void LoadTexturesForMapobject(MapObject mapObject)
        {
            if (mapObject.AtlasImage != null) LoadTexture(mapObject.AtlasImage);
            if (mapObject.Image != null) LoadTexture(mapObject.Image);
            if (mapObject.ImageAttacking != null) LoadTexture(mapObject.ImageAttacking);
            if (mapObject.ImageBroken != null) LoadTexture(mapObject.ImageBroken);
            if (mapObject.ImageCastSpell != null) LoadTexture(mapObject.ImageCastSpell);
            if (mapObject.ImageDead != null) LoadTexture(mapObject.ImageDead);
            if (mapObject.ImageDisabled != null) LoadTexture(mapObject.ImageDisabled);
            if (mapObject.ImageGrayed != null) LoadTexture(mapObject.ImageGrayed);
            if (mapObject.ImageHappy != null) LoadTexture(mapObject.ImageHappy);
            if (mapObject.ImageHurt != null) LoadTexture(mapObject.ImageHurt);
            if (mapObject.ImageOpen != null) LoadTexture(mapObject.ImageOpen);
            if (mapObject.ImageSuprised != null) LoadTexture(mapObject.ImageSuprised);
            if (mapObject.ImageTriggered != null) LoadTexture(mapObject.ImageTriggered);
            if (mapObject.ImageUnhappy != null) LoadTexture(mapObject.ImageUnhappy);
            if (mapObject.ImageUsed != null) LoadTexture(mapObject.ImageUsed);
        }

        /// <summary>
        /// The null test comes first, so oldBitmap is dereferenced only when it is set. A new
        /// bitmap is loaded only when the path differs, and a failed load leaves ImageSource null.
        /// </summary>
        public static void LoadImage(ImageBrush image, string path)
        {
            var oldBitmap = image.ImageSource;

            if (image.ImageSource == null || oldBitmap.UriSource.OriginalString != path)
            {
                image.ImageSource = LoadBitmap(path);
            }
        }
        public static void UnloadExpensiveTextures()
        {
            List<string> imagesToRemove = new List<string>();

            foreach (string path in TextureCache.Keys)
            {
                if (path.EndsWith("scroll6_2.png"))
                {
                    imagesToRemove.Add(path);
                }
                if (path.EndsWith("village2.png"))
                {
                    imagesToRemove.Add(path);
                }
                if (path.EndsWith("cg.png"))
                {
                    imagesToRemove.Add(path);
                }
                if (path.EndsWith("eld-cg5_3.png"))
                {
                    imagesToRemove.Add(path);
                }
                if (path.EndsWith("wizardSkullCG.png"))
                {
                    imagesToRemove.Add(path);
                }

                if (path.EndsWith("village_interface1.png"))
                {
                    imagesToRemove.Add(path);
                }
            }
        }
        /// <summary>
        /// Uses the same check as above. On success, Height/Width and ActualHeight/ActualWidth are
        /// set to the bitmap's pixel size; a failed load sets Source to null and leaves the size
        /// unchanged.
        /// </summary>
        public static void LoadImage(Image image, string path)
        {
            BitmapImage oldBitmap = image.Source;

            if (image.Source == null || oldBitmap.UriSource.OriginalString != path)
            {
                BitmapImage bitmap = LoadBitmap(path);

                image.Source = bitmap;
                if (bitmap == null) return;
                image.ActualHeight = image.Height = bitmap.PixelHeight;
                image.ActualWidth = image.Width = bitmap.PixelWidth;
            }
        }

        /// <summary>
        /// Creates a BitmapImage whose UriSource keeps path, which the LoadImage checks compare
        /// against. Its pixel size is copied from the cached or newly loaded texture, and any
        /// exception returns null.
        /// </summary>
        public static BitmapImage LoadBitmap(string path)
        {
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.CreateOptions = BitmapCreateOptions.None;
                bitmap.UriSource = new Uri(path, UriKind.Relative);

                Texture2D texture;

                if (TextureCache.TryGetValue(path, out texture) == false)
                {
                    string filename = @"\Application\Content\"+path.Substring(11).Replace('/', '\\');

                    texture = DarkQuestVITA.AppMain.LoadAsyncTexture(filename);

                    TextureCache.Add(path, texture);
                }

                bitmap.PixelWidth = texture.Width;
                bitmap.PixelHeight = texture.Height;

                return bitmap;
            }
            catch (Exception)
            {
            }

            return null;
        }


        /// <summary>
        /// Projects the cell's top-left corner to pixels and rejects it when it lies beyond the
        /// screen plus the extra offset on the right or bottom, or before minus that offset on the
        /// left or top. With a GridWidth of 32, cell X 3 and scrolling X -40 give 56 before scale.
        /// </summary>
        public static bool IsOnScreen(GridCell cell, Vector2 scrolling, double screenWidth, double screenHeight, float scale, float widthExtraOffset, float heightExtraOffset)
        {
            double tileX = cell.X * AppConstants.GridWidth + scrolling.X;
            double tileY = (cell.Y * AppConstants.GridHeight) + scrolling.Y;

			tileX *= scale;
			tileY *= scale;
			
            if (tileX * Application.Current.ScaleFactor > screenWidth + widthExtraOffset)
                return false;

            if (tileY * Application.Current.ScaleFactor > screenHeight + heightExtraOffset)
                return false;

            if (tileX < -widthExtraOffset) return false;
            if (tileY < -heightExtraOffset) return false;

            return true;
        }

        /// <summary>
        /// Works like IsOnScreen without margins, but the left and top tests add the object's width
        /// and height in pixels. An object that only partly overlaps the screen therefore still
        /// counts as visible.
        /// </summary>
        public static bool IsMapObjectOnScreen(MapObject mapObject, Vector2 scrolling, double screenWidth, double screenHeight, float scale)
        {
            double tileX = mapObject.Position.X * AppConstants.GridWidth + scrolling.X;
            double tileY = (mapObject.Position.Y * AppConstants.GridHeight) + scrolling.Y;

			tileX *= scale;
			tileY *= scale;
			
            if (tileX * Application.Current.ScaleFactor > screenWidth)
                return false;

            if (tileY * Application.Current.ScaleFactor > screenHeight)
                return false;

            if (tileX + (mapObject.Size.X * AppConstants.GridWidth) < 0) return false;
            if (tileY + (mapObject.Size.Y * AppConstants.GridHeight) < 0) return false;

            return true;
        }

        /// <summary>
        /// Uses the current map scrolling and ScaleFactor but no zoom scale, and returns the cell's
        /// top-left corner.
        /// </summary>
        public static Vector2 GetGridCellScreenCoordinates(GridCell cell)
        {
            double coordX = cell.X * AppConstants.GridWidth + App.Singleton.MainPage.GameControl.MapControl.MapScrolling.X;
            double coordY = (cell.Y * AppConstants.GridHeight) + App.Singleton.MainPage.GameControl.MapControl.MapScrolling.Y;

            coordX *= Application.Current.ScaleFactor;
            coordY *= Application.Current.ScaleFactor;

            return new Vector2((float)coordX, (float)coordY);
        }
    }
}
