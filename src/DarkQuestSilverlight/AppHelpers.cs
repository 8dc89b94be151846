/*
 * Groups the game's shared static helpers: percent, lerp, clamp and log maths; reflection that
 * turns attribute strings into field values and writes editable fields back out as attribute text;
 * a streaming reader that builds an XmlData tree, plus recursive searches over that tree; and
 * linear searches over map areas, objects, regions and conditions. SetObjectFields hands each
 * matching name/value pair to SetVariableFromField. CreateMapObjectStringXml uses IsEditableType
 * to choose which fields to write. Both packaged-file loaders open a stream and pass it to
 * LoadXmlDataFromFileContents. StartTimeLog and ReportTimeLog share one static timestamp, and one
 * static Random is shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A set of tricks and utilities to make editing easier.
    /// </summary>
    public static class AppHelpers
    {
        /// <summary>
        /// Returns percent of value with no clamping, so Percent(80f, 25) is 20f and a percent of
        /// 150 gives one and a half times value.
        /// </summary>
        public static float Percent(float value, int percent)
        {
            return percent * value / 100f;
        }

        /// <summary>
        /// Works in float and then truncates toward zero: Percent(7, 50) is 3.5 and becomes 3, and
        /// Percent(-7, 50) becomes -3.
        /// </summary>
        public static int Percent(int value, int percent)
        {
            return (int)((float)percent * (float)value / 100f);
        }

        /// <summary>
        /// Set by StartTimeLog and read by ReportTimeLog; there is only one, so starting a second
        /// timing overwrites the first.
        /// </summary>
        static DateTime PerfomanceTimer;
        public static bool IsOdd(int value)
        {
            // For negative odd numbers value % 2 is -1, which is still non-zero, so IsOdd(-3) is
            // true.
            return !(value % 2 == 0);
        }

        /// <summary>
        /// Returns the text after the last dot: "A.B.C" gives "C". Empty entries are dropped, so
        /// "A.B." gives "B". An empty string, or one made only of dots, leaves no words, and
        /// indexing at -1 throws IndexOutOfRangeException.
        /// </summary>
        public static string RemoveNamespaceFromString(string value)
        {
            string[] words = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return words[words.Length - 1];
        }

        /// <summary>
        /// Walks the public fields returned by GetFields. For each field it checks every [name,
        /// value] pair, comparing names exactly and case-sensitively. Pairs that name no field are
        /// ignored. If a name appears twice, both values are applied in list order and the last one
        /// stays. Parse errors from SetVariableFromField are not caught here.
        /// </summary>
        public static void SetObjectFields(object setobject, List<string[]> namevaluepairs)
        {
            Type type = setobject.GetType();
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo member in fields)
            {
                for (int j = 0; j < namevaluepairs.Count; j++)
                {
                    if (namevaluepairs[j][0] == member.Name)
                    {
                        SetVariableFromField(member, setobject, namevaluepairs[j][1]);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the scroll offset, then divides by the scaled cell size. Casting to int
        /// truncates toward zero, so the decrement for negative positions keeps cells left of or
        /// above the origin off cell 0. Half a cell left of the origin gives -0.5, which becomes
        /// -1.5 and casts to -1.
        /// </summary>
        public static GridCell FindMapGridpointFromMouse(Vector2 mouseposition, Vector2 scrolling, Vector2 scale)
        {
            Vector2 pos = new Vector2(mouseposition.X - scrolling.X, mouseposition.Y - scrolling.Y);
            float touchGridIndexX = (pos.X) / (AppConstants.GridWidth * scale.X);
            float touchGridIndexY = (pos.Y) / (AppConstants.GridHeight * scale.Y);
            if (pos.X < 0) touchGridIndexX--;
            if (pos.Y < 0) touchGridIndexY--;
            return new GridCell((int)(touchGridIndexX), (int)(touchGridIndexY));
        }

        /// <summary>
        /// Checks only the top-level scripts, not their subscripts. It returns the Subscripts of
        /// the first Event script whose EventId equals id exactly, or null if there is none.
        /// </summary>
        public static AdvancedScript[] FindScriptNest(AdvancedScript[] scripts, string type, string id)
        {
            for (int i = 0; i < scripts.Length; i++)
            {
                if (scripts[i].Id == AdvancedScriptId.Event)
                {
                    string xmlId = scripts[i].GetValue("EventId");
                    if (xmlId == id)
                    {
                        return scripts[i].Subscripts;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Find an xml node that matches the search string
        /// </summary>
        /// <param name="type"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static XmlData FindXmlNodeWithType(string type, XmlData xml)
        {
            // Depth-first and pre-order: the node itself is tested first, then each child subtree
            // in order. The first match found is returned, so with duplicates the one earliest in
            // document order wins.
            if (type == xml.Type)
                return xml;
            else
            {
                for (int i = 0; i < xml.Children.Count; i++)
                {
                    XmlData found = FindXmlNodeWithType(type, xml.Children[i]);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Rotate point
        /// </summary>
        public static GridCell RotateCell(int cellX, int cellY, int copyFromX, int copyFromY, int copyFromWidth, int copyFromHeight)
        {
            int baseX = cellX - copyFromX;
            int baseY = cellY - copyFromY;

            int newx = copyFromX + copyFromWidth - baseY - 1;
            int newy = copyFromY + baseX;
            return new GridCell(newx, newy);
        }


        /// <summary>
        /// Find an xml node that matches the search string
        /// </summary>
        /// <param name="type"></param>
        /// <param name="Id"></param>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static XmlData FindXmlNodeWithTypeAndId(string type, string Id, XmlData xml)
        {
            // A node matches only when both its Type and its "Id" value are equal; otherwise the
            // search goes on depth-first through the children, and the first match in document
            // order is returned.
            if (type == xml.Type && xml.GetValue("Id") == Id)
                return xml;
            else
            {
                for (int i = 0; i < xml.Children.Count; i++)
                {
                    XmlData found = FindXmlNodeWithTypeAndId(type, Id, xml.Children[i]);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Load the contents of the xml file (templates.xml for instance) and load the contents of the file
        /// into a xmldata struct to do with as you please.
        /// </summary>
        /// <param name="stream">the stream, returned from File.Open(...)</param>
        /// <returns></returns>
        public static XmlData LoadXmlDataFromFileContents(Stream stream)
        {
            // Only Element and EndElement nodes shape the tree; text, comments and other node
            // kinds are skipped. current is the node that receives new children. When an element
            // is deeper than previousDepth, current moves down to its own most recent child. When
            // an end tag is shallower, current moves back up one Parent. Trace
            // <A><B/><C><D/></C></A>: A becomes root; B at depth 1 stays under A because A had no
            // children yet; C goes under A; D at depth 2 moves current to C; </C> moves back to A;
            // </A> moves to null.
            XmlReader vReader = XmlReader.Create(stream);
            XmlData root = null;
            XmlData current = null;
            XmlData previousChildParent = null;
            int previousDepth = 0;
            while (vReader.Read())
            {
                if ((vReader.NodeType == XmlNodeType.Element) || (vReader.NodeType == XmlNodeType.EndElement))
                {
                    if (vReader.NodeType == XmlNodeType.Element)
                    {
                        // Moving down to the last child added makes that element the parent of the
                        // new one. When current has no children yet, as for the first child of the
                        // root, current stays where it is.
                        if (vReader.Depth > previousDepth)
                        {
                            previousChildParent = current;
                            previousDepth = vReader.Depth;
                            if (current.Children.Count > 0)
                                current = current.Children[current.Children.Count - 1];
                        }
                        XmlData newnode = new XmlData();
                        newnode.Type = vReader.Name;
                        newnode.Parent = current;
                        // Copies every attribute into NameValues in reader order. The reader is
                        // left on an attribute, and the next Read moves on to the following node.
                        for (int i = 0; i < vReader.AttributeCount; i++)
                        {
                            vReader.MoveToNextAttribute();
                            newnode.NameValues.Add(new XmlNameValuePair(vReader.Name, vReader.Value));
                        }
                        if (current != null) current.Children.Add(newnode);
                        // The first element becomes the root and the first current. Every later
                        // node has Root set, but the root's own Root field is not assigned here.
                        if (root == null)
                        {
                            root = newnode;
                            current = root;
                        }
                        else
                        {
                            newnode.Root = root;
                        }
                    }
                    else if (vReader.NodeType == XmlNodeType.EndElement)
                    {
                        // An end tag at the same depth as previousDepth closes a sibling element
                        // at that level, so current stays put. Only a shallower end tag moves
                        // current up.
                        if (vReader.Depth < previousDepth)
                        {
                            previousDepth = vReader.Depth;
                            current = current.Parent;
                        }
                    }
                }
                
            }
            // The reader is closed here, but callers still dispose the stream themselves after
            // this returns.
            vReader.Close();
            return root;

        }

        /// <summary>
        /// Can throw an exception if file capacity 0k.
        /// 
        /// Only produces access denied if trying to open directory.
        /// 
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static XmlData LoadXmlFromPackagedContents(string name)
        {
            // name is appended to the "/Application/" prefix as given, so it must include any
            // subfolder and the extension. File.Open throws if the file does not exist.
            Stream stream = null;
            String pathStr = "/Application/";
            stream = File.Open(pathStr + name, FileMode.Open, FileAccess.Read);
            XmlData xml = LoadXmlDataFromFileContents(stream);
            stream.Dispose();
            return xml;
        }

        /// <summary>
        /// Builds a new generator and retries until BuildRandomDungeon reports success. Every
        /// attempt gets the same randomizer and settings objects. There is no attempt limit, so a
        /// setup that can never succeed loops forever.
        /// </summary>
        public static XmlData CreateXmlMapFromRandomGenerator(CustomRandom randomizer, RandomGeneratorSettings settings)
        {
            var r = new AdventureEditor.RandomDungeonGenerators.DungeonGeneratorLinkedRooms(randomizer,settings);
            int tried = 0;
            while (r.BuildRandomDungeon() == false)
            {
                tried++;
                // The failed generator is dropped and a full collection is forced before the next
                // one is built, so a failed generator is released before its replacement is
                // allocated.
                r = null;
                GC.Collect();
                r = new AdventureEditor.RandomDungeonGenerators.DungeonGeneratorLinkedRooms(randomizer, settings);
            }

            XmlData data = r.ConvertToXmlDungeon();

            // The skeleton map is loaded fresh from file on each call, so generated nodes added
            // below do not pile up across calls. The dungeon's child nodes are appended to the
            // first MapObjects node found in it.
            XmlData mapData = LoadMapFromPackagedContents("MultiplayerSkeleton");
            List<XmlData> x = AppData.Templates.FindAllTypes(mapData, "MapObjects");
            x[0].Children.AddRange(data.Children);
            return mapData;
        }


        /// <summary>
        /// Load the map object
        /// </summary>
        /// <param name="mapName">The map name without folder or extension; it is loaded from Content/Maps/</param>
        /// <returns></returns>
        public static XmlData LoadMapFromPackagedContents(string mapName)
        {
            Stream stream = null;
            String pathStr = "/Application/Content/";
            // Builds the full path from the map name, so "MultiplayerSkeleton" becomes
            // "/Application/Content/Maps/MultiplayerSkeleton.xml".
            pathStr = string.Format(pathStr + "Maps/{0}.xml", mapName);
            stream = File.Open(pathStr, FileMode.Open, FileAccess.Read);
            XmlData xml = LoadXmlDataFromFileContents(stream);
            stream.Dispose();
            return xml;
        }

        /// <summary>
        /// Reads a count followed by length-prefixed UTF-8 strings from the stream
        /// </summary>
        public static List<string> LoadMap(Stream stream)
        {
            // Reads a 4-byte string count, then for each string a 4-byte length followed by that
            // many UTF-8 bytes. BitConverter uses the machine's byte order. The shared 1024-byte
            // buffer caps each string: a longer length makes Read throw ArgumentException. A count
            // of zero or less returns an empty list.
            byte[] numberArr = new byte[1024];
            byte[] integerArray = new byte[4];

            List<string> buffer = new List<string>();
            //load number of lines
            int read = stream.Read(integerArray, 0, 4);
            int stringcount = BitConverter.ToInt32(integerArray, 0);
            for (int j = 0; j < stringcount; j++)
            {
                read = stream.Read(integerArray, 0, 4);
                int strnumber = BitConverter.ToInt32(integerArray, 0);

                read = stream.Read(numberArr, 0, strnumber);
                string output = System.Text.Encoding.UTF8.GetString(numberArr, 0, strnumber);
                buffer.Add(output);
            }
            return buffer;
        }

        /// <summary>
        /// Checks to see if the member isnt a delegate event, prevents the editor from messing with events
        /// </summary>
        /// <param name="Member"></param>
        /// <returns></returns>
        public static bool IsEditableType(FieldInfo Member)
        {
            // A whitelist of types the editor may read and write; every enum type is accepted as
            // well. Anything else, such as delegate fields, returns false, so
            // CreateMapObjectStringXml leaves it out.
            if (Member.FieldType == typeof(int)) return true;
            else if (Member.FieldType == typeof(System.UInt16)) return true;
            else if (Member.FieldType == typeof(uint)) return true;
            else if (Member.FieldType == typeof(double)) return true;
            else if (Member.FieldType == typeof(float)) return true;
            else if (Member.FieldType == typeof(bool)) return true;
            else if (Member.FieldType == typeof(string)) return true;
            else if (Member.FieldType == typeof(string[])) return true;
            else if (Member.FieldType == typeof(GridCell)) return true;
            else if (Member.FieldType == typeof(ValueModifier)) return true;
            else if (Member.FieldType == typeof(SpellMultiplier)) return true;
            else if (Member.FieldType == typeof(DoubleValue)) return true;
            else if (Member.FieldType == typeof(DoubleValueModifier)) return true;
            else if (Member.FieldType == typeof(MultiTreasure)) return true;
            else if (Member.FieldType.IsEnum) return true; //defined enums should be accessible as well
            else return false;                      
        }
        /// <summary>
        /// Gets the experience of the hero
        /// </summary>
        /// <returns></returns>
        public static Int32 GetExperienceFromHeroOrPary(MapObject hero)
        {
            // Reads the Experience field of the object it is given directly.
            return hero.Experience;
        }

        /// <summary>
        /// Gets the gold of the hero
        /// </summary>
        /// <returns></returns>
        public static Int32 GetGoldFromHeroOrPary(MapObject hero)
        {
            return hero.Gold;
        }
        /// <summary>
        /// Change the gold of the hero by the given amount
        /// </summary>
        /// <param name="hero"></param>
        /// <param name="goldChange"></param>
        public static void ChangeGoldFromHeroOrPary(MapObject hero, int goldChange)
        {
            // Adds the change as given, with no bounds, so a large negative change can leave Gold
            // below zero.
            hero.Gold += goldChange;
        }
        /// <summary>
        /// Set the gold of the hero
        /// </summary>
        /// <param name="hero"></param>
        /// <param name="gold"></param>
        public static void SetGoldFromHeroOrPary(MapObject hero, int gold)
        {
            hero.Gold = gold;
        }
        /// <summary>
        /// Clamp a value to the range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static void Clamp(ref double value, double min, double max)
        {
            // min is applied before max, so if min is greater than max the result is max: Clamp(5,
            // 10, 0) first becomes 10 and then 0. A NaN value fails both tests and stays NaN.
            if (value < min)
                value = min;
            if (value > max)
                value = max;
        }
        /// <summary>
        /// Clamp a value to the range.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static void Clamp(ref float value, float min, float max)
        {
            // Same order as the double overload: min is checked first and max second, so a
            // reversed range returns max and a NaN value stays NaN.
            if (value < min)
                value = min;
            if (value > max)
                value = max;
        }

        /// <summary>
        /// Lerps between x and y using weight (0-1.0f)
        /// </summary>
        public static float Lerp(float x, float y, float weight)
        {
            // weight is not clamped, so values outside 0..1 extrapolate: Lerp(0, 10, 2) is 20.
            return x + weight * (y - x);
        }
        /// <summary>
        /// Lerps between x and y using weight (0-1.0f)
        /// </summary>
        public static float Lerp(int x, int y, float weight)
        {
            // The integer ends are promoted to float and the result is not rounded: Lerp(1, 2,
            // 0.5f) is 1.5f.
            return x + weight * (y - x);
        }
        /// <summary>
        /// Lerps between x and y using weight (0-1.0f)
        /// </summary>
        public static byte Lerp(byte x, byte y, float weight)
        {
            // The difference is taken as int, so a falling range works: Lerp(200, 100, 0.5f) is
            // 150. The float result is truncated, so Lerp(10, 20, 0.55f) gives 15.
            return (byte)(x + weight * (y - x));
        }
        /// <summary>
        /// Converts to an xml file for easier managing
        /// eg (Create an xml buffer before calling, then after)
        /// 
        /// StringBuilder buffer = new StringBuilder();
        /// buffer.Append("<MapObjects>");
        /// ExportMapObjects(buffer);
        /// buffer.Append("</MapObjects>");
        /// xml.LoadFromString(buffer.ToString());
        /// </summary>
        /// 
        public static string CreateMapObjectStringXml(MapObject mapboject)
        {
            // Produces one element as text with '#' in place of spaces between attributes, e.g.
            // <MapObject#Gold="50"#Name="Orc"#/>. Attributes follow the order GetFields returns.
            // Fields that are null, or whose text is "0" or "False", are left out; this also drops
            // a string field that holds exactly "0".
            string stringBuffer = "<MapObject";

            Type type = mapboject.GetType();
            FieldInfo[] fields = type.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (IsEditableType(field))
                {
                    object value = field.GetValue(mapboject);
                    if (value != null)
                    {
                        // Floats are written in the invariant culture so the decimal point is
                        // always '.', which ParseCultureFloat reads back on load.
                        string valueStr = value is float ? ((float)value).ToString(System.Globalization.CultureInfo.InvariantCulture) : value.ToString();
                        if (field.FieldType.IsArray)
                        {
                            // The only array type IsEditableType accepts is string[], and
                            // reference-type array covariance lets it be read as object[]. Items
                            // are joined with ", ", which the string[] branch of
                            // SetVariableFromField splits apart again.
                            object[] arr = (object[])value;
                            valueStr = "";
                            for (int i = 0; i < arr.Length; i++)
                            {
                                valueStr += arr[i].ToString();
                                if (i + 1 < arr.Length)
                                    valueStr += ", ";
                            }
                        }
                        if (valueStr != "0" && valueStr != "False")
                        {
                            string pair = "#" + field.Name + "=\"" + valueStr + "\"";
                            stringBuffer += pair;
                        }
                    }

                }
            }
            stringBuffer += "#/>";
            return stringBuffer;
        }

        public static float ParseCultureFloat(string value)
        {
            float result = 0;
            // TryParse failure leaves result at 0, so bad text such as "abc" returns 0 without
            // throwing. NumberStyles.Any also accepts surrounding white space, thousands
            // separators and currency symbols.
            Single.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result);
            return result;

        }

        /// <summary>
        /// Convert a string to the object with the expected field variable
        /// 
        /// Warning, one wrong letter and NO game for you!
        /// </summary>
        /// <returns></returns>
        public static void SetVariableFromField(FieldInfo member, object theobject, string value)
        {
            // Chooses a parser by exact field type; a type not listed falls through with no branch
            // and the field is left unchanged. Enum names are matched case-sensitively here. The
            // int, uint, byte, ushort and bool parsers throw on malformed text, and bool accepts
            // "True" or "false" in any case.
            if (member.FieldType.IsEnum)
                member.SetValue(theobject, Enum.Parse(member.FieldType, value, false));
            else if (member.FieldType == typeof(int))
                member.SetValue(theobject, int.Parse(value));
            else if (member.FieldType == typeof(uint))
                member.SetValue(theobject, UInt32.Parse(value));
            else if (member.FieldType == typeof(byte))
                member.SetValue(theobject, byte.Parse(value));
            else if (member.FieldType == typeof(System.UInt16))
                member.SetValue(theobject, UInt16.Parse(value));
            else if (member.FieldType == typeof(Single))
            {
                member.SetValue(theobject, ParseCultureFloat(value));
            } 
            else if (member.FieldType == typeof(bool))
                member.SetValue(theobject, bool.Parse(value));
            else if (member.FieldType == typeof(string))
                member.SetValue(theobject, value);
            else if (member.FieldType == typeof(GridCell))
            {
                member.SetValue(theobject, new GridCell(value));
            }
            else if (member.FieldType == typeof(Vector2))
            {
                // Expects "x,y". Only the first two parts are used, and fewer than two parts
                // throws IndexOutOfRangeException. Spaces after the comma are allowed because
                // ParseCultureFloat permits white space.
                string[] result = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                member.SetValue(theobject, new Vector2(ParseCultureFloat(result[0]), ParseCultureFloat(result[1])));
            }
            else if (member.FieldType == typeof(string[]))
            {
                // Splits on commas and removes one leading space from each item, undoing the ", "
                // join used by CreateMapObjectStringXml: "a, b,c" gives ["a","b","c"]. Empty
                // entries are dropped, so result[i][0] always exists. Only one space is removed,
                // so "a,  b" keeps " b".
                string[] result = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < result.Length; i++)
                {
                    if (result[i][0] == ' ')
                    {
                        result[i] = result[i].Substring(1, result[i].Length - 1);
                    }
                }
                member.SetValue(theobject, result);
            }
            else if (member.FieldType == typeof(ValueModifier))
            {
                member.SetValue(theobject, new ValueModifier(value));
            }
            else if (member.FieldType == typeof(MultiTreasure))
            {
                MultiTreasure t = new MultiTreasure(value);
                member.SetValue(theobject, t);
            }
            else if (member.FieldType == typeof(DoubleValue))
            {
                // Splits on commas and spaces, so "3, 5" and "3 5" both give 3 and 5. Only the
                // first two numbers are used.
                string[] result = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                member.SetValue(theobject, new DoubleValue(int.Parse(result[0]), int.Parse(result[1])));
            }
            else if (member.FieldType == typeof(DoubleValueModifier))
            {
                // Only a '%' on the first number makes the modifier a percentage; a '%' on the
                // second is removed but does not change the type. "10%, 20%" gives Percentage with
                // 10 and 20, while "10, 20%" gives Additive with 10 and 20.
                string[] result = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                ValueModifierId type = ValueModifierId.Additive;
                int valueprefix;
                int valuepost;
                if (result[0][result[0].Length - 1] == '%')
                {
                    type = ValueModifierId.Percentage;
                    valueprefix = int.Parse(result[0].Substring(0, result[0].Length - 1));

                }
                else
                    valueprefix = int.Parse(result[0]);
                if (result[1][result[1].Length - 1] == '%')
                    valuepost = int.Parse(result[1].Substring(0, result[1].Length - 1));
                else
                    valuepost = int.Parse(result[1]);
                
                member.SetValue(theobject, new DoubleValueModifier(valueprefix, valuepost, type));

            }
            else if (member.FieldType == typeof(SpellMultiplier))
            {
                string[] result = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The first token is matched to a SpellMultiplierId name ignoring case, and the
                // second is the integer amount. A missing token throws IndexOutOfRangeException.
                SpellMultiplierId type = (SpellMultiplierId)Enum.Parse(typeof(SpellMultiplierId), result[0], true);
                int amount = int.Parse(result[1]);
                member.SetValue(theobject, new SpellMultiplier(type, amount));

            }
            else if (member.FieldType == typeof(TargetAlignmentId[]))
            {
                // Each comma- or space-separated token becomes one element, matched ignoring case.
                // Enum.Parse also accepts numeric strings, so a number is taken as the underlying
                // value.
                string[] result = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                TargetAlignmentId[] a = new TargetAlignmentId[result.Length];
                for (int i = 0; i < a.Length; i++)
                {
                    
                    a[i] = (TargetAlignmentId)Enum.Parse(typeof(TargetAlignmentId), result[i], true);
                }
                member.SetValue(theobject, a);
            }
            else if (member.FieldType == typeof(TargetGroupId[]))
            {
                // Parsed the same way as the TargetAlignmentId[] branch: one element per token,
                // each matched to a TargetGroupId name ignoring case.
                string[] result = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                TargetGroupId[] a = new TargetGroupId[result.Length];
                for (int i = 0; i < a.Length; i++)
                {
                    a[i] = (TargetGroupId)Enum.Parse(typeof(TargetGroupId), result[i], true);
                }
                member.SetValue(theobject, a);
            }
        }

        /// <summary>
        /// Swap values
        /// </summary>
        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

  

        /// <summary>
        /// Compares only the object's Position, not its Size, so a multi-tile object matches only
        /// on its origin tile. The first match in list order is returned, or null.
        /// </summary>
        public static MapObject FindMapLayerObjectOnTile(int x, int y, MapLayerId layer, MapArea map)
        {
            List<MapObject> objects = map.MapObjects;    
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].Layer == layer)
                {

                    if (objects[i].Position.X == x && objects[i].Position.Y == y)
                    {
                        return objects[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same origin-tile test as FindMapLayerObjectOnTile, but filtered by object type instead
        /// of layer.
        /// </summary>
        public static MapObject FindMapObjectTypeObjectOnTile(int x, int y, MapObjectType type, MapArea map)
        {
            List<MapObject> objects = map.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].Type == type)
                {

                    if (objects[i].Position.X == x && objects[i].Position.Y == y)
                    {
                        return objects[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Find a specific instanced map object (useful for events and networked games)
        /// </summary>
        public static MapObject FindMapbojectWithUniqueId(Map map, uint id)
        {
            // Searches the areas in order and returns the first object with this InstanceId, or
            // null if no area holds one.
            for (int i = 0; i < map.Areas.Count; i++)
            {
                List<MapObject> objects = map.Areas[i].MapObjects;
                for (int j = 0; j < objects.Count; j++)
                {
                    if (objects[j].InstanceId == id)
                        return objects[j];
                }
            }
            return null;
        }

        /// <summary>
        /// Appends matches to the caller's list without clearing it. The node passed in is never
        /// tested itself, only its descendants, visited depth-first in pre-order.
        /// </summary>
        public static void FindAllXmlTypes(string type, XmlData xml, List<XmlData> list)
        {
            for (int i = 0; i < xml.Children.Count; i++)
            {
                if (xml.Children[i].Type == type)
                {
                    list.Add(xml.Children[i]);
                }
                FindAllXmlTypes(type, xml.Children[i], list);
            }
        }

        public static GridCell GetRelativePosition(MapObject mapObject)
        {
            // Converts map coordinates into coordinates relative to the object's own area by
            // subtracting the area's origin.
            return new GridCell(mapObject.Position.X - mapObject.MapAreaRef.X, mapObject.Position.Y - mapObject.MapAreaRef.Y);
        }

        public static int GetSingleMapRelativeIndex(MapObject mapObject)
        {
            GridCell relative = new GridCell(mapObject.Position.X - mapObject.MapAreaRef.X, mapObject.Position.Y - mapObject.MapAreaRef.Y);
            // Row-major index into the area: an area at (10,5) with width 8 and an object at
            // (13,7) gives relative (3,2) and index 2*8+3 = 19.
            return relative.Y * mapObject.MapAreaRef.Width + relative.X;
        }

        public static bool IsMapIndexWithinBounds(int index, MapArea map)
        {
            // Only the flat index is checked against Tiles.Length; the row and column are not
            // checked separately.
            if (index < 0)
                return false;
            if (!(index < map.Tiles.Length))
                return false;
            return true;
        }

        public static int GetSingleMapRelativeIndex(GridCell position, MapArea map)
        {
            GridCell relative = new GridCell(position.X - map.X, position.Y - map.Y);
            // Same row-major formula as the MapObject overload, but using a given position and
            // area.
            return relative.Y * map.Width + relative.X;
        }

        public static GridCell GetRelativePosition(GridCell position, MapArea map)
        {
            return new GridCell(position.X - map.X, position.Y - map.Y);
        }
	       
        public static List<MapObject> FindMapbojectInTeamAndType(MapArea map, string team, MapObjectType type)
        {
            List<MapObject> list = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                // Team names must match exactly, and the type must match too; the order follows
                // MapObjects.
                if (objects[i].Team == team && objects[i].Type == type)
                {
                    list.Add(objects[i]);
                }
            }
            return list;
        }
        /// <summary>
        /// Excludes friendly or friendly characters
        /// Excludes charmed enemies as well
        /// </summary>
        public static List<MapObject> FindAllTeamEnemiesInRange(MapArea map, string team,MapObject excludeSelf)
        {
            List<MapObject> list = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                // Every character in the area is considered, with no distance test. Non-characters
                // and excludeSelf are skipped. Enemies are included, and so are friends charmed
                // this turn.
                if (objects[i].Type != MapObjectType.Character)
                    continue;
                if (excludeSelf != null && excludeSelf == objects[i])
                    continue;
                if (AppSupportFunctions.AreEnemies(objects[i].Team, team) ||
                    (objects[i].IsCharmedThisTurn && AppSupportFunctions.AreFriends(objects[i].Team, team)))
                {
                    list.Add(objects[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Excludes friendly or friendly characters
        /// </summary>
        public static List<MapObject> FindAllTeamFriendsInRange(MapArea map, string team, MapObject excludeSelf)
        {
            List<MapObject> list = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                // Keeps characters that AreFriends reports as friendly to team, with excludeSelf
                // left out; being charmed does not remove anyone from this list.
                if (objects[i].Type != MapObjectType.Character)
                    continue;
                if (excludeSelf != null && excludeSelf == objects[i])
                    continue;
                if (AppSupportFunctions.AreFriends(objects[i].Team, team))
                {
                    list.Add(objects[i]);
                }
            }
            return list;
        }

        public static List<MapObject> FindMapbojectInTeam(MapArea map, string team)
        {
            List<MapObject> list = new List<MapObject>();
            List<MapObject> objects = map.MapObjects;
            for (int i = 0; i < objects.Count; i++)
            {
                // Exact team string match with no filter on object type.
                if (objects[i].Team == team)
                {
                    list.Add(objects[i]);
                }
            }
            return list;
        }
        /// <summary>
        /// Will search through entire map to find a specific condition
        /// </summary>
        public static Condition FindConditionWithName(Map map, string name)
        {
            // Returns the first condition with exactly this name, or null if none has it.
            List<Condition> conds = map.Conditions;
            for (int i = 0; i < conds.Count; i++)
            {
                if (conds[i].Name == name)
                    return conds[i];
            }
            return null;
        }

        /// <summary>
        /// Will return a Mapobject as long as it occupies the specified tile. If it is larger than the tile size,
        /// it will return the object if it occupies the tile to get its size from the mapobject.
        /// </summary>
        public static List<MapObject> FindMapbojectsOnTile(MapArea map, int x, int y)
        {
            List<MapObject> objects = new List<MapObject>();
            List<MapObject> mapObjects = map.MapObjects;
            for (int i = 0; i < mapObjects.Count; i++)
            {
                int objectX = mapObjects[i].Position.X;
                int objectY = mapObjects[i].Position.Y;
                // Occupancy is half-open: an object at (4,6) with size (2,1) covers x 4 and 5 on
                // row 6 only. A zero size never matches. The Contains check stops the same
                // instance being added twice if it appears twice in MapObjects.
                if (x >= objectX && x < (objectX + mapObjects[i].Size.X))
                {
                    if (y >= objectY && y < (objectY + mapObjects[i].Size.Y))
                    {
                        if (!objects.Contains(mapObjects[i]))
                        {
                            objects.Add(mapObjects[i]);
                        }
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// Get all objects with an ID in the entire map
        /// </summary>
        public static List<MapObject> FindGlobalMapObjectsWithId(Map map, string id)
        {
            List<MapObject> result = new List<MapObject>();
            // Collects matches area by area, in area order, through the overload that appends to a
            // shared list.
            for (int i = 0; i < map.Areas.Count; i++)
            {
                FindGlobalMapObjectsWithId(map.Areas[i], id, result);
            }
            return result;
        }

        /// <summary>
        /// Get all objects with an ID in the map area
        /// </summary>
        public static void FindGlobalMapObjectsWithId(MapArea map, string id, List<MapObject> list)
        {
            // Appends to the caller's list without clearing it, so repeated calls build up
            // results.
            List<MapObject> objects = map.MapObjects;
            for (int j = 0; j < objects.Count; j++)
            {
                if (objects[j].Id == id)
                {
                    list.Add(objects[j]);
                }
            }
        }
        /// <summary>
        /// Get all objects with an ID in the map area
        /// </summary>
        public static List<MapObject> FindMapObjectsWithId(MapArea map, string id)
        {
            List<MapObject> result = new List<MapObject>();
            {
                // Same test as the appending overload, but the results go into a new list for one
                // area.
                List<MapObject> objects = map.MapObjects;
                for (int j = 0; j < objects.Count; j++)
                {
                    if (objects[j].Id == id)
                    {
                        result.Add(objects[j]);
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Get an object in the entire map with this name
        /// </summary>
        public static MapObject FindGlobalMapObjectWithName(Map map, string name)
        {
            for (int i = 0; i < map.Areas.Count; i++)
            {
                // The first area that holds a match wins, so a name used in more than one area
                // resolves to the earliest area.
                MapObject mapObject = FindFirstMapObjectWithName(map.Areas[i], name);
                if (mapObject != null)
                    return mapObject;
            }
            return null;
        }

        /// <summary>
        /// Get a map object with this name
        /// </summary>
        public static MapObject FindFirstMapObjectWithName(MapArea map, string name)
        {            
            // Exact name match; the first object in list order is returned, or null.
            List<MapObject> objects = map.MapObjects;
            for (int j = 0; j < objects.Count; j++)
            {
                if (objects[j].Name == name)
                {
                    return objects[j];
                }
            }
            return null;
        }

        public static MapRegion FindRegionInLocation(MapArea map, GridCell location)
        {
            List<MapRegion> objects = map.Regions;
            for (int j = 0; j < objects.Count; j++)
            {
                int objectX = objects[j].Position.X;
                int objectY = objects[j].Position.Y;
                // Regions use the same half-open rectangle test as map objects. Where regions
                // overlap, the one earliest in the list is returned.
                if (location.X >= objectX && location.X < (objectX + objects[j].Size.X))
                {
                    if (location.Y >= objectY && location.Y < (objectY + objects[j].Size.Y))
                    {
                        return objects[j];
                    }
                }
            }
            return null;
        }
        public static double Log(double a, double newBase)
        {
            // Base 1 and bases 0 or +infinity give NaN, except that for a = 1 those bases fall
            // through and give a zero result. Otherwise this is the change-of-base formula: Log(8,
            // 2) = 3.
            if (newBase == 1) return Double.NaN;

            if ((a != 1) && ((newBase == 0) || Double.IsPositiveInfinity(newBase))) {  
                return Double.NaN;
            }
            return Math.Log(a) / Math.Log(newBase);
        }

        /// <summary>
        /// Used for debugging, I need to know how long sections of code take at times
        /// </summary>
        public static void StartTimeLog()
        {
            // Stamps the shared start time that ReportTimeLog measures against; DateTime.Now
            // limits the precision.
            PerfomanceTimer = System.DateTime.Now;
        }
        public static void ReportTimeLog(string name)
        {
            // Logs the milliseconds since the last StartTimeLog. Without an earlier start, the
            // timer still holds its default DateTime and the reported figure is very large.
            UnityEngine.Debug.Log(name + ": " + (System.DateTime.Now - PerfomanceTimer).TotalMilliseconds.ToString());
        }
        /// <summary>
        /// The seed is the low 31 bits of the current tick count, so it is never negative. This
        /// single instance is shared by every caller and, like any System.Random, is not
        /// synchronised.
        /// </summary>
        public static Random Random = new Random((int)(System.DateTime.Now.Ticks & 0x7FFFFFFF));
    }

    public static class AppMessenger
    {
        public static void OnTileDiscovered(MapObject heroDiscovered, GridCell position)
        {
        }

    }
}
