/*
 * Saves and restores a game map as a binary file that wraps an XML text of its objects plus a
 * per-area table of discovered tiles. Save builds the XML into the shared TextBuilder on the
 * caller's thread. It then hands the map and path to a background thread started by the static
 * constructor, which writes the file under LockObject and clears Map and IsSaving when done.
 * Walls, unknowns and decorations are kept out of each save and written by SaveStaticObjects to a
 * separate file; Load splices that file's text back into each area's object list before parsing
 * the XML and applying the stored visibility. Cached strings for small numbers, booleans and
 * attribute names let the writers append without building new strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using System.IO;
using System.Threading;
using Sce.PlayStation.HighLevel.UI;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// All state is static and shared: TextBuilder is the one output buffer every Helper writer
    /// appends to, and Save and the worker thread coordinate through LockObject, Map and
    /// _pauseEvent.
    /// </summary>
    public static class StateSaveLoading
    {
        /// <summary>
        /// Tags written as ushort before each block of the save file, and Load switches on them.
        /// MapArea carries no payload of its own and is followed directly by a Visibility block.
        /// </summary>
        private enum FileDataEnty : ushort
        {
            Unknown = 0,
            FileVersion = 1,
            XmlMap = 2,
            MapAreas = 3,
            MapArea = 4,
            Visibility = 5,
        }

        /// <summary>
        /// Written after the FileVersion tag in saves and first in the static file; Load reads it
        /// back but does not compare it.
        /// </summary>
        private static int FileVersion = 1;


        // Optimized collection currently used when saving and loading map objects
        private static CustomStringBuilder TextBuilder = new CustomStringBuilder(1024 * 500);

        // Cached temporary area for saving area visibility
        private static Byte[] TempVisibilityArray = new Byte[1024 * 100];

        // Save thread
        private static Thread AsyncSaveThread;

        private static XmlData XmlRoot;
        // The file name to save to
        private static string SaveFileName;
        // Map to save
        private static Map Map;
        // The lock that the above two variables use
        private static object LockObject = new object();
        /// <summary>
        /// Auto-reset, so each Set wakes the worker once. Several Save calls before it wakes leave
        /// a single signal, and the worker then writes whatever Map and SaveFileName hold last.
        /// </summary>
        private static AutoResetEvent _pauseEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set to true by Save and back to false by the worker at the end of each pass, whether the
        /// write succeeded or threw.
        /// </summary>
        public static bool IsSaving = false;


        /// <summary>
        /// Runs on first use of the class, so the worker thread exists before any Save;
        /// IsBackground keeps it from holding the process open.
        /// </summary>
        static StateSaveLoading()
        {
            AsyncSaveThread = new Thread(AsyncSaving);
            AsyncSaveThread.IsBackground = true;
            AsyncSaveThread.Start();

            // Cached string values for static parts of the map xml file. Optimization tweek for memory leak warnings.
            for (int i = 0; i < 1000; ++i)
            {
                // Index equals the value, e.g. GCHelperNumbers[42] is "42" and
                // GCHelperNumbersNegative[42] is "-42"; slot 0 of the negative table is "-0",
                // which WriteGCNumber never picks.
                GCHelperNumbers[i] = i.ToString();
                GCHelperNumbersNegative[i] = "-" + i.ToString(); ;
            }
            for (int i = 0; i < GCMapObjectElementIdString.Length; ++i)
            {
                // Each slot holds the enum member's own name, such as "Position" for index 2, so
                // attribute names come from the enum without a new string per write.
                GCMapObjectElementIdString[i] = ((MapObjectElementId)i).ToString();
            }
        }

        /// <summary>
        /// Copies the first length chars of dest_string into char_buffer, reading from the
        /// StringBuilder and writing to the array; both must hold at least length chars or indexing
        /// throws.
        /// </summary>
        static public void CopyIntoString(System.Text.StringBuilder dest_string, char[] char_buffer,  int length)
        {
            for (int i = 0; i < length; ++i)
            {
                 char_buffer[ i ] = dest_string[i];
            }
        }

        /// <summary>
        /// Attribute names for a MapObject element, turned into strings by the static constructor;
        /// Count must stay last because it sizes GCMapObjectElementIdString.
        /// </summary>
        private enum MapObjectElementId : byte
        {
            // Common fine tuning for game objects
            Id = 0,
            Name,
            Position,
            PixelOffset,
            TileIndex,
            DropId,
            LinkToObject,
            IsDead,
            IsCharmedThisTurn,
            IsBlindedThisTurn,
            Health,
            BlockMagicCharges,
            IsBlockingAttacksThisTurn,
            IsExitedDungeon,
            IsMonsterAwake,
            IsPowerUp,
            MovesRemaining,
            RetaliationBlade,
            ActionsRemaining,
            RenderAngle,
            Team,
            Gold,
            MovementPoolRemaining,
            HasTriggered,
            IsBroken,
            IsOpen,
            HasSearched,
            IsDisarmed,
            IsHidden,
            ScriptRefs,
            SkillIds,
            EndMapObject,
            Count
        }

        /// <summary>
        /// Indexed by (int)MapObjectElementId.
        /// </summary>
        private static string[] GCMapObjectElementIdString = new string[(int)MapObjectElementId.Count];
        private static string GCHelperTrue = "true";
        private static string GCHelperFalse = "false";
        private static string[] GCHelperNumbers = new string[1000];
        private static string[] GCHelperNumbersNegative = new string[1000];
        private static bool WriteToMapOnly;

        /// <summary>
        /// The worker loop. It sleeps while Map is null, and on each pass it writes the map text
        /// that Save built into the binary save. All of this happens under LockObject, so Save
        /// blocks until the current write finishes.
        /// </summary>
        public static void AsyncSaving()
        {
            while (true)
            {
                // The event can be left signalled with no map pending, because a Save that lands
                // during a pass is written on the next loop without waiting. The loop therefore
                // re-checks Map after each wake.
                while (Map == null)
                {
                    _pauseEvent.WaitOne();
                }

                AppHelpers.StartTimeLog();

                // Held for the whole write so Save cannot rebuild TextBuilder or replace Map and
                // SaveFileName midway.
                lock (LockObject)
                {
                    try
                    {
                        // TextBuilder already holds the map text, built by Save on the calling
                        // thread. It is written beside the save, which it replaces only once it is
                        // complete, so a failed write leaves the last save as it was.

                        FileStream saveStream = new FileStream(SaveFileName + ".tmp", FileMode.Create);
                        if (saveStream != null)
                        {
                            using (BinaryWriter fs = new BinaryWriter(saveStream))
                            {
                                // Layout: ushort FileVersion tag, int32 version; ushort XmlMap
                                // tag, int32 char count, the chars; ushort MapAreas tag, int32
                                // area count; then per area the MapArea and Visibility tags, int32
                                // tile count and one byte per tile.
                                fs.Write((ushort)FileDataEnty.FileVersion);
                                fs.Write(FileVersion);

                                fs.Write((ushort)FileDataEnty.XmlMap);
                                fs.Write(TextBuilder.Length);
                                // m_ChunkChars is the builder's backing array; only its first
                                // Length chars are the current text.
                                fs.Write(TextBuilder.m_ChunkChars, 0, TextBuilder.Length);
                                
                                fs.Write((ushort)FileDataEnty.MapAreas);
                                fs.Write(Map.Areas.Count);

                                // Areas are written in list order and matched back by index on
                                // load, so the loaded map must have the same areas in the same
                                // order.
                                for (int a = 0; a < Map.Areas.Count; ++a)
                                {
                                    fs.Write((ushort)FileDataEnty.MapArea);
                                    fs.Write((ushort)FileDataEnty.Visibility);
                                    fs.Write(Map.Areas[a].TilesDiscovered.Length);

                                    for (int c = 0; c < Map.Areas[a].TilesDiscovered.Length; ++c)
                                    {
                                        // Discovered tiles become 1, others 0. The scratch array
                                        // is reused for each area and only its first
                                        // TilesDiscovered.Length bytes are written, so an area can
                                        // hold at most 102,400 tiles.
                                        TempVisibilityArray[c] = (Map.Areas[a].TilesDiscovered[c] == false ? (byte)0 : (byte)1);
                                    }

                                    fs.Write(TempVisibilityArray, 0, Map.Areas[a].TilesDiscovered.Length);
                                }

                                fs.Close();
                            }
                            // The old save is removed first so Move can rename the finished .tmp
                            // onto the same name.
                            File.Delete(SaveFileName);
                            File.Move(SaveFileName + ".tmp", SaveFileName);
                        }
                    }
                    catch (System.Exception error)
                    {

                    }
                    

                    // Important: Map must be null once completed, as this flags the thread that no work is pending
                    Map = null;
                    // This flag say..It's okay, we are done saving... Let the game know that as well.
                    IsSaving = false;
                }
                // Reports the time since StartTimeLog for this pass.
                AppHelpers.ReportTimeLog("SAVE: ");
            }
        }


        /// <summary>
        /// Writes only walls, unknowns and decorations into a separate file, without tags: just
        /// version, length and chars. Each area's objects after the first follow a "&lt;MapObjects &gt;"
        /// of their own. Load splices this file into every saved state. TextBuilder is swapped
        /// temporarily because the write helpers always append to it.
        /// </summary>
        public static void SaveStaticObjects(Map map, string saveFileName)
        {
            // Same fixed folder as Save and Load, which prefix their names the same way.
            saveFileName = "/Documents/" + saveFileName;
            CustomStringBuilder intoBuilder = new CustomStringBuilder(1024 * 800);
            CustomStringBuilder original = TextBuilder;
            TextBuilder = intoBuilder;
            // Area 0's objects come first with no marker, so Load's Split puts them in piece 0,
            // and each later marker begins the piece for the next area.
            for (int a = 0; a < map.Areas.Count; ++a)
            {
                if (a > 0)
                {
                    HelperWriteXmlBegin("MapObjects");
                    HelperWriteXmlBeginChildren();
                }
                for (int c = 0; c < map.Areas[a].MapObjects.Count; ++c)
                {
                    MapObject mapObject = map.Areas[a].MapObjects[c];

                    if (mapObject.Type == MapObjectType.Wall ||
                         mapObject.Type == MapObjectType.Unknown ||
                         mapObject.Type == MapObjectType.Decoration)
                    {
                        WriteMapObject(mapObject);
                    }
                }
            }

            FileStream saveStream = new FileStream(saveFileName, FileMode.Create);
            if (saveStream != null)
            {
                using (BinaryWriter fs = new BinaryWriter(saveStream))
                {
                    // Only map exists in our map string currently
                    fs.Write(FileVersion);
                    // Char count, which Load passes to ReadChars to read the text back.
                    fs.Write(intoBuilder.Length);
                    fs.Write(intoBuilder.m_ChunkChars, 0, intoBuilder.Length);
                }

                // Restores the shared builder so later map saves append to their own buffer again.
                TextBuilder = original;

                saveStream.Close();
            }
        }

        /// <summary>
        /// Rebuilds the dynamic part of the map as XML in TextBuilder. It writes the Map element
        /// with its header attributes, Counter elements holding their scripts, the map's script
        /// references, then Areas &gt; Area &gt; MapObjects. Save calls it under LockObject, and
        /// the worker writes the result.
        /// </summary>
        private static void WriteMapToTextBuilder(Map map)
        {
            // Starts the text over; without it each save would append to the previous one's text.
            TextBuilder.Clear();

            HelperWriteXmlBegin("Map");

            for (int f = 0; f < map.XmlHeader.NameValues.Count; ++f)
            {
                // The saved objects are the level: a generated map is not built anew on load.
                if (map.XmlHeader.NameValues[f].Name != "MapGenerationAlgorithm")
                    HelperWriteXmlParameter(map.XmlHeader.NameValues[f].Name, map.XmlHeader.NameValues[f].Value);
            }
            HelperWriteXmlBeginChildren();

            for (int c = 0; c < map.Counters.Count; ++c)
            {
                HelperWriteXmlBegin("Counter");
                HelperWriteXmlParameter("Id", map.Counters[c].Id);
                HelperWriteXmlParameter("Value", map.Counters[c].Value);
                HelperWriteXmlBeginChildren();
                // Scripts write themselves into the same builder, between the Counter's open and
                // close tags.
                map.Counters[c].Script.Scripts.Write(TextBuilder);
                HelperWriteXmlClose(true, "Counter");
            }

            for (int e = 0; e < map.ScriptRefs.Count; ++e)
            {
                map.ScriptRefs[e].Write(TextBuilder);
            }

            HelperWriteXmlBegin("Areas");
            HelperWriteXmlBeginChildren();


            for (int a = 0; a < map.Areas.Count; ++a)
            {
                HelperWriteXmlBegin("Area");
                HelperWriteXmlBeginChildren();

                // Begin plus BeginChildren produce exactly "<MapObjects >", the marker Load
                // searches for to splice in each area's static objects; changing this spacing
                // breaks that match.
                HelperWriteXmlBegin("MapObjects");
                HelperWriteXmlBeginChildren();

                for (int i = 0; i < map.Areas[a].MapObjects.Count; ++i)
                {
                    MapObject mapObject = map.Areas[a].MapObjects[i];

                    if (mapObject.Type == MapObjectType.Wall ||
                        mapObject.Type == MapObjectType.Unknown ||
                        mapObject.Type == MapObjectType.Decoration)
                    {
                        //Static map objects do not need to be saved
                    }
                    else
                    {
                        WriteMapObject(mapObject);
                    }
                }

                // hasChildren true writes a full closing tag on its own line.
                HelperWriteXmlClose(true, "MapObjects");
                HelperWriteXmlClose(true, "Area");
            }

            HelperWriteXmlClose(true, "Areas");
            HelperWriteXmlClose(true, "Map");
        }

        /// <summary>
        /// Builds the map text on the calling thread and queues the file write. The path is fixed
        /// under /Documents/. A later call before the thread wakes replaces the pending map and file name.
        /// </summary>
        public static void Save(Map map, string fileName)
        {
            fileName = "/Documents/" + fileName;

            // Building the text inside the lock keeps it from changing while the worker writes a
            // previous save, so this call waits until that write ends.
            lock (LockObject)
            {
                WriteMapToTextBuilder(map);
                IsSaving = true;
                SaveFileName = fileName;
                Map = map;
                // Signals only after Map is set, which is what the worker checks before writing.
                _pauseEvent.Set();
            }
        }

        /// <summary>
        /// Writes one self-closing MapObject element. Name, Id, Position and IsHidden are always
        /// written, and flags and counters only when not zero, false or null. HasTriggered,
        /// IsBroken, IsOpen, HasSearched and IsDisarmed are written only for the object types that
        /// use them, even when false.
        /// </summary>
        private static void WriteMapObject(MapObject mapObjectRef)
        {
            HelperWriteXmlBegin("MapObject");
            HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Name], mapObjectRef.Name);
            HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Id], mapObjectRef.Id);
            HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Position], mapObjectRef.Position);
            if (mapObjectRef.PixelOffset != Vector2.Zero)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.PixelOffset], mapObjectRef.PixelOffset);
            if (mapObjectRef.TileIndex != GridCell.Zero)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.TileIndex], mapObjectRef.TileIndex);
            if (mapObjectRef.DropId != null)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.DropId], mapObjectRef.DropId);
            if (mapObjectRef.LinkToObject != null)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.LinkToObject], mapObjectRef.LinkToObject);
            if (mapObjectRef.IsDead)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsDead], mapObjectRef.IsDead);
            if (mapObjectRef.IsCharmedThisTurn)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsCharmedThisTurn], mapObjectRef.IsCharmedThisTurn);
            if (mapObjectRef.IsBlindedThisTurn)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsBlindedThisTurn], mapObjectRef.IsBlindedThisTurn);
            if (mapObjectRef.Health != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Health], mapObjectRef.Health);
            if (mapObjectRef.BlockMagicCharges != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.BlockMagicCharges], mapObjectRef.BlockMagicCharges);
            if (mapObjectRef.IsBlockingAttacksThisTurn)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsBlockingAttacksThisTurn], mapObjectRef.IsBlockingAttacksThisTurn);
            if (mapObjectRef.IsExitedDungeon)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsExitedDungeon], mapObjectRef.IsExitedDungeon);
            if (mapObjectRef.IsMonsterAwake)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsMonsterAwake], mapObjectRef.IsMonsterAwake);
            if (mapObjectRef.IsPowerUp)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsPowerUp], mapObjectRef.IsPowerUp);
            if (mapObjectRef.MovesRemaining != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.MovesRemaining], mapObjectRef.MovesRemaining);
            if (mapObjectRef.RetaliationBlade)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.RetaliationBlade], mapObjectRef.RetaliationBlade);
            if (mapObjectRef.ActionsRemaining != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.ActionsRemaining], mapObjectRef.ActionsRemaining);
            if (mapObjectRef.RenderAngle != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.RenderAngle], mapObjectRef.RenderAngle);
            if (mapObjectRef.Team != null)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Team], mapObjectRef.Team);
            if (mapObjectRef.Gold != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.Gold], mapObjectRef.Gold);
            if (mapObjectRef.MovementPoolRemaining != 0)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.MovementPoolRemaining], mapObjectRef.MovementPoolRemaining);
            if (mapObjectRef.Type == MapObjectType.Trigger || mapObjectRef.Type == MapObjectType.ItemTrigger || mapObjectRef.Type == MapObjectType.ActivatePickup)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.HasTriggered], mapObjectRef.HasTriggered);
            if (mapObjectRef.Type == MapObjectType.BreakableTreasure)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsBroken], mapObjectRef.IsBroken);
            if (mapObjectRef.Type == MapObjectType.Chest || mapObjectRef.Type == MapObjectType.Door)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsOpen], mapObjectRef.IsOpen);
            if (mapObjectRef.Type == MapObjectType.Searchable)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.HasSearched], mapObjectRef.HasSearched);
            if (mapObjectRef.Type == MapObjectType.Trap)
                HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsDisarmed], mapObjectRef.IsDisarmed);
            HelperWriteXmlParameter(GCMapObjectElementIdString[(int)MapObjectElementId.IsHidden], mapObjectRef.IsHidden);
            
            // Script references become one attribute joined by ", ", e.g. ScriptRefs="a, b" for
            // two entries.
            if (mapObjectRef.ScriptRefs != null && mapObjectRef.ScriptRefs.Length > 0)
            {
                TextBuilder.Append("ScriptRefs");
                TextBuilder.Append("=\"");
                for (int i = 0; i < mapObjectRef.ScriptRefs.Length; ++i)
                {
                    if (i > 0)
                        TextBuilder.Append(", ");
                    TextBuilder.Append(mapObjectRef.ScriptRefs[i]);
                }
                TextBuilder.Append("\" ");

            }
        
            // Each item's Id is repeated once per stack count, so item 5 with Stack 2 followed by
            // item 9 with Stack 1 gives SkillIds="5, 5, 9".
            if (mapObjectRef.Items != null && mapObjectRef.Items.Count > 0)
            {
                TextBuilder.Append("SkillIds");
                TextBuilder.Append("=\"");
                for (int i = 0; i < mapObjectRef.Items.Count; ++i)
                {
                    if (i > 0)
                        TextBuilder.Append(", ");
                    for (int c = 0; c < mapObjectRef.Items[i].Stack; ++c)
                    {
                        if (c > 0)
                            TextBuilder.Append(", ");
                        TextBuilder.Append(mapObjectRef.Items[i].Object.Id);
                    }
                }
                TextBuilder.Append("\" ");
            }

            // false gives the " />" ending, since a MapObject has no child elements.
            HelperWriteXmlClose(false, "MapObject");
        }

        static private string GCHelperEqualsDiv = "=\"";
        static private string GCHelperComma = ", ";
        static private string GCHelperDiv = "\" ";

        /// <summary>
        /// Uses a cached string for -999 to 999 and formats other values; e.g. 42 appends
        /// GCHelperNumbers[42], -5 appends GCHelperNumbersNegative[5], and 1000 or -1000 go to
        /// Append(int).
        /// </summary>
        static private void WriteGCNumber(int value)
        {
            if (value >= 0 && value < GCHelperNumbers.Length)
                TextBuilder.Append(GCHelperNumbers[value]);
            else if (value < 0 && value > -GCHelperNumbersNegative.Length)
                TextBuilder.Append(GCHelperNumbersNegative[-value]);
            else
                TextBuilder.Append(value);
        }

        static private string TESTSTRING = "HELLO";

        /// <summary>
        /// Each overload appends id="value" plus a trailing space, so attributes can follow one
        /// another directly after HelperWriteXmlBegin.
        /// </summary>
        private static void HelperWriteXmlParameter(string id, string value)
        {
            TextBuilder.Append(id);
            TextBuilder.Append(GCHelperEqualsDiv);
            TextBuilder.Append(value);
            TextBuilder.Append(GCHelperDiv);
        }
        private static void HelperWriteXmlParameter(string id, int value)
        {
            TextBuilder.Append(id);
            TextBuilder.Append(GCHelperEqualsDiv);
            WriteGCNumber(value);
            TextBuilder.Append(GCHelperDiv);
        }
        private static void HelperWriteXmlParameter(string id, bool value)
        {
            TextBuilder.Append(id);
            TextBuilder.Append(GCHelperEqualsDiv);
            if (value)
                TextBuilder.Append(GCHelperTrue);
            else
                TextBuilder.Append(GCHelperFalse);
            TextBuilder.Append(GCHelperDiv);
        }
        /// <summary>
        /// A cell (4, -2) is written as id="4, -2" followed by a space.
        /// </summary>
        private static void HelperWriteXmlParameter(string id, GridCell value)
        {
            TextBuilder.Append(id);
            TextBuilder.Append(GCHelperEqualsDiv);
            WriteGCNumber(value.X);
            TextBuilder.Append(GCHelperComma);
            WriteGCNumber(value.Y);
            TextBuilder.Append(GCHelperDiv);
        }
        /// <summary>
        /// InvariantCulture keeps a dot as the decimal separator, so 1.5 is written as "1.5"
        /// whatever the device's culture.
        /// </summary>
        private static void HelperWriteXmlParameter(string id, Vector2 value)
        {
            TextBuilder.Append(id);
            TextBuilder.Append(GCHelperEqualsDiv);
            TextBuilder.Append(value.X.ToString(System.Globalization.CultureInfo.InvariantCulture));
            TextBuilder.Append(GCHelperComma);
            TextBuilder.Append(value.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
            TextBuilder.Append(GCHelperDiv);
        }
        private static void HelperWriteXmlBeginChildren()
        {
            TextBuilder.Append(">");
        }
        /// <summary>
        /// With children it closes on a new line as &lt;/Type&gt;; without, it ends the open tag as
        /// " /&gt;". A BeginChildren call must come first in the first case and must not in the
        /// second.
        /// </summary>
        private static void HelperWriteXmlClose(bool hasChildren, string xmlType)
        {
            if (hasChildren)
            {                
                TextBuilder.Append("\n\r</");
                TextBuilder.Append(xmlType);
                TextBuilder.Append(">");
            }
            else
            {               
                TextBuilder.Append(" />");
            }
        }
        /// <summary>
        /// Starts each element on a new indented line and leaves the tag open for attributes, e.g.
        /// "&lt;Map " for the root.
        /// </summary>
        private static void HelperWriteXmlBegin(string xmlType)
        {
            TextBuilder.Append("\n\r\t");
            TextBuilder.Append("<");
            TextBuilder.Append(xmlType);
            TextBuilder.Append(" ");
        }
        
        /// <summary>
        /// Reads a save written by the worker and splices in the static file's objects. It then
        /// parses the combined XML into a new map, sets it as AppData.Session.Map, and applies the
        /// stored tile visibility to its areas by index. Both files are opened from /Documents/
        /// with FileMode.Open, so a missing file throws.
        /// </summary>
        public static void Load(string fileName, string staticFile)
        {

            fileName = "/Documents/" + fileName;
            staticFile = "/Documents/" + staticFile;

            List<byte[]> allAreaVisibilityLists = new List<byte[]>();
            
            FileStream loadStream = new FileStream(fileName, FileMode.Open);
            using (BinaryReader br = new BinaryReader(loadStream))
            {
                // Reads tag after tag until the end of the stream; each case must consume exactly
                // its block's payload, or the next tag is read from the wrong offset.
                while (br.BaseStream.Position < br.BaseStream.Length)
                {
                    FileDataEnty id = (FileDataEnty)br.ReadUInt16();
                    switch (id)
                    {
                        case FileDataEnty.FileVersion:
                            {
                                // Read to move past the version.
                                int version = br.ReadInt32();
                            }                            
                            break;
                        // No payload: the area's data follows under the next Visibility tag.
                        case FileDataEnty.MapArea:
                            break;
                        case FileDataEnty.MapAreas:
                            {
                                // The area count is read to move past it; areas are counted by the
                                // Visibility blocks instead.
                                int length = br.ReadInt32();
                            }
                            break;
                        case FileDataEnty.Visibility:
                            {
                                int length = br.ReadInt32();
                                byte[] visibilityList = br.ReadBytes(length);
                                // One list per area, in file order.
                                allAreaVisibilityLists.Add(visibilityList);
                            }
                            break;
                        case FileDataEnty.XmlMap:
                            {
                                int length = br.ReadInt32();
                                char[] xmlTextMaps = br.ReadChars(length);
                                char[] xmlTextMapsStatic;
                                FileStream staticStream = new FileStream(staticFile, FileMode.Open);
                                using (BinaryReader brStatic = new BinaryReader(staticStream))
                                {
                                    // The static file has no tags: version, char count, then
                                    // chars, as SaveStaticObjects wrote them.
                                    int version = brStatic.ReadInt32();
                                    int lengthStatic = brStatic.ReadInt32();
                                    xmlTextMapsStatic = brStatic.ReadChars(lengthStatic);
                                }
                                staticStream.Close();


                                StringBuilder totalbuilder = new StringBuilder(xmlTextMaps.Length + xmlTextMapsStatic.Length);

                                totalbuilder.Append(xmlTextMaps);

                                string myKeyName = "<MapObjects >";
                                // Each area's static objects go after that area's "<MapObjects >".
                                string[] staticAreas = new string(xmlTextMapsStatic).Split(new string[] { myKeyName }, StringSplitOptions.None);
                                int area = 0;

                                // Scans the saved text for each marker and inserts the next piece
                                // right after it, so the objects land inside that area's
                                // MapObjects element. The pieces cannot contain the marker, so
                                // scanning over inserted text finds no extra match.
                                for (int i = 0; i < totalbuilder.Length - myKeyName.Length; ++i)
                                {
                                    bool found = true;
                                    for (int c = 0; c < myKeyName.Length; ++c)
                                    {
                                        if (totalbuilder[i + c] != myKeyName[c])
                                        {
                                            found = false;
                                            break;
                                        }
                                    }
                                    if (found)
                                    {
                                        totalbuilder.Insert(i + myKeyName.Length, staticAreas[area]);
                                        // Stops once every piece is placed.
                                        if (++area == staticAreas.Length)
                                            break;
                                    }
                                }

                                char[] AtlData = new char[totalbuilder.Length];
                                totalbuilder.CopyTo(0, AtlData, 0, totalbuilder.Length);

                                // The merged text is written to a memory stream, which is rewound
                                // to 0 so the XML loader reads it from the start.
                                MemoryStream memoryStream = new MemoryStream(AtlData.Length);
                                BinaryWriter bufferedWriter = new BinaryWriter(memoryStream);
                       
                                bufferedWriter.Write(AtlData);
                                memoryStream.Position = 0;

                                XmlData XmlResult = AppHelpers.LoadXmlDataFromFileContents(memoryStream);
                                Map resultMap = AppSupportFunctions.CreateMap(XmlResult);
                                // The parsed header is kept on the map, where
                                // WriteMapToTextBuilder reads its attributes on the next save.
                                resultMap.XmlHeader = XmlResult;
                                AppData.Session.Map = resultMap;
                            }
                            break;
                        case FileDataEnty.Unknown:
                            break;
                    }
                }
            }

            // Apply the cached visibility lists to the areas of the loaded map
            for (int a = 0; a < AppData.Session.Map.Areas.Count; ++a)
            {
                // Needs at least as many Visibility blocks as the map has areas, each at least as
                // long as that area's TilesDiscovered, or indexing throws.
                for (int c = 0; c < AppData.Session.Map.Areas[a].TilesDiscovered.Length; ++c)
                {
                    // Any non-zero byte marks the tile discovered, matching the 1 the worker
                    // writes.
                    AppData.Session.Map.Areas[a].TilesDiscovered[c] = (allAreaVisibilityLists[a][c] == 0 ? false : true);
                }
            }

            loadStream.Close();
        }
    }

}
