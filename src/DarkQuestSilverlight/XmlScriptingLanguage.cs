/*
 * Runs XML scripts by calling this class's methods by name through reflection. The constructor
 * indexes the public methods of the runtime type, so a subclass's public methods are callable too.
 * Execute walks the script tree, and ScriptFunction turns a node's Variable children into
 * arguments and calls the named method. Results tagged RefAs are kept for later lookup by
 * SelectFromRefAs, and the static methods below are commands that work on the shared session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sce.PlayStation.Core;

namespace DarkQuestSilverlight
{
    public class XmlScriptingLanguage
    {
        protected List<object> GlobalVariables = new List<object>();
        protected Dictionary<string, object> GlobalReferences = new Dictionary<string, object>();
        protected Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        public XmlScriptingLanguage()
        {
            Assembly thisExe = this.GetType().Assembly;

            Type thisType = this.GetType();
            if (thisType != null)
            {
                MethodInfo[] allMethods = thisType.GetMethods();
                for (int c = 0; c < allMethods.Length; ++c)
                {
                    // Dictionary.Add throws on a repeated key, so two public methods with the same
                    // name, such as overloads, make construction fail.
                    Methods.Add(allMethods[c].Name, allMethods[c]);
                }
            }
        }

        public void Execute(XmlData xml)
        {
            for (int i = 0; i < xml.Children.Count; ++i)
            {
                RecursiveFunctionCall(xml.Children[i]);
            }
        }

        /// <summary>
        /// Function and ConditionalEntry nodes are called. A Roll node draws a number from 1 to
        /// Sides inclusive and enters each RollNumber child whose Min to Max range covers the draw.
        /// After that, every node's Function and Roll children run in order, so nested commands run
        /// after the node's own call.
        /// </summary>
        protected void RecursiveFunctionCall(XmlData function)
        {
            if (function.Type == "Function" || function.Type == "ConditionalEntry")
            {
                ScriptFunction(function);
            }
            if (function.Type == "Roll")
            {
                string sidesValue = function.GetValue("Sides");
                if (sidesValue != null)
                {
                    int sides = 0;
                    if (int.TryParse(sidesValue, out sides))
                    {
                        // Example: Sides="6" gives Next(1, 7), a roll of 1 to 6, and a RollNumber
                        // with Min="1" and Max="3" then runs on 1, 2 or 3.
                        int roll = AppData.Session.Random.Next(1, sides + 1);

                        for (int a = 0; a < function.Children.Count; ++a)
                        {
                            if (function.Children[a].Type == "RollNumber")
                            {
                                string minString = function.Children[a].GetValue("Min");
                                string maxString = function.Children[a].GetValue("Max");
                                int min = 1;
                                int max = 1;
                                // int.TryParse sets its out value to 0 when parsing fails, so a
                                // missing Min or Max reads as 0, not the 1 set above.
                                int.TryParse(minString, out min);
                                int.TryParse(maxString, out max);
                                if (roll >= min && roll <= max)
                                {
                                    // The RollNumber node itself is not called; its Function and
                                    // Roll children run through the loop at the end of this
                                    // recursive call.
                                    RecursiveFunctionCall(function.Children[a]);
                                }
                            }
                        }
                    }
                }
            }
            for (int a = 0; a < function.Children.Count; ++a)
            {
                if (function.Children[a].Type == "Function" || function.Children[a].Type == "Roll")
                {
                    RecursiveFunctionCall(function.Children[a]);
                }
            }
        }

        /// <summary>
        /// Creates an object of the type named by Id with its parameterless constructor and gathers
        /// the Variable children as values or nested call results. These are assigned by position
        /// to the public fields as strings, so field i gets parameters[i].ToString(). There must be
        /// at least as many values as public fields.
        /// </summary>
        protected object DataStructure(XmlData dataScriptFunction)
        {
            object instance = System.Activator.CreateInstance(System.Type.GetType(dataScriptFunction.GetValue("Id")));


            List<object> parameters = new List<object>();
            for (int i = 0; i < dataScriptFunction.Children.Count; ++i)
            {
                string id = dataScriptFunction.Children[i].GetValue("Id");
                string value = dataScriptFunction.Children[i].GetValue("Value");
                if (dataScriptFunction.Children[i].Type == "Variable")
                {
                    if (value != null)
                    {
                        parameters.Add(value);
                    }
                    else if (dataScriptFunction.Children[i].Children.Count > 0)
                    {
                        parameters.Add(ScriptFunction(dataScriptFunction.Children[i].Children[0]));
                    }
                }
            }


            FieldInfo[] fields = instance.GetType().GetFields();

            for (int i = 0; i < fields.Length; ++i)
            {
                AppHelpers.SetVariableFromField(fields[i], instance, parameters[i].ToString());
            }
            return instance;
        }

        /// <summary>
        /// Arguments are strings from Value, objects built by DataStructure, or results of a nested
        /// call in the variable's first child. The called method must accept them as given, since
        /// Invoke converts nothing, which is why RandomValue parses its own strings.
        /// </summary>
        protected object ScriptFunction(XmlData scriptFunction)
        {
            string function = scriptFunction.GetValue("Id");

            List<object> parameters = new List<object>();
            for (int i = 0; i < scriptFunction.Children.Count; ++i)
            {
                string id = scriptFunction.Children[i].GetValue("Id");
                string value = scriptFunction.Children[i].GetValue("Value");
                string type = scriptFunction.Children[i].GetValue("Type");

                if (scriptFunction.Children[i].Type == "Variable")
                {
                    if (type == "DataStructure")
                    {
                        parameters.Add(DataStructure(scriptFunction.Children[i].Children[0]));
                    }
                    else if (value != null)
                    {
                        parameters.Add(value);
                    }                   
                    else if (scriptFunction.Children[i].Children.Count > 0)
                    {
                        parameters.Add(ScriptFunction(scriptFunction.Children[i].Children[0]));
                    }
                }
            }

            object result = CallMethodFromName(function, parameters);

            if (result != null)
            {
                string refAs = scriptFunction.GetValue("RefAs");
                if (refAs != null)
                {
                    // Only non-null results are stored, and Add throws if the same RefAs name is
                    // stored twice.
                    GlobalReferences.Add(refAs, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for an unknown name. Static methods are invoked too, and the instance
        /// passed is then ignored.
        /// </summary>
        protected object CallMethodFromName(string name, List<object> parameters)
        {
            MethodInfo info = null;
            if (Methods.TryGetValue(name, out info))
            {            
                 if (parameters.Count > 0)
                     return info.Invoke(this, parameters.ToArray());
                else
                    return info.Invoke(this, null);
            }
            return null;
        }

        /// <summary>
        /// Both loaders parse the XML, build the map, keep the XML as its header and make it the
        /// session map. A packaged map keeps its id, while a generated one gets null.
        /// </summary>
        public static Map LoadMapFromDisk(string mapId)
        {
            XmlData XmlResult = AppHelpers.LoadMapFromPackagedContents(mapId);
            Map resultMap = AppSupportFunctions.CreateMap(XmlResult);
            resultMap.XmlHeader = XmlResult;
            resultMap.Id = mapId;
            AppData.Session.Map = resultMap;
            return resultMap;
        }

        public static Map LoadMapFromGenerator(RandomGeneratorSettings settings)
        {
            // A null settings argument falls back to default RandomGeneratorSettings.
            XmlData XmlResult = AppHelpers.CreateXmlMapFromRandomGenerator(AppData.Session.LevelGeneratorRandom, settings ?? new RandomGeneratorSettings());
            Map resultMap = AppSupportFunctions.CreateMap(XmlResult);
            resultMap.XmlHeader = XmlResult;
            resultMap.Id = null;
            AppData.Session.Map = resultMap;
            return resultMap;
        }

        public object SelectFromRefAs(string name)
        {
            object result = null;
            GlobalReferences.TryGetValue(name, out result);
            return result;
        }

        public static int RandomValue(string min, string max)
        {
            // Both bounds are inclusive: "1" and "6" give Next(1, 7), so 1 to 6. Non-numeric text
            // makes int.Parse throw.
            return AppData.Session.Random.Next(int.Parse(min), int.Parse(max) + 1);
        }

        public static MapObject CreateHero(string id)
        {            
            MapObject MapObject = AppSupportFunctions.CreateHeroCharacter(id);
            AppData.Session.HeroRefs.Add(MapObject);
            return MapObject;
        }
        public static void JoinTeam(MapObject mapObject, string newTeam)
        {
            mapObject.Team = newTeam;
        }
    }
}
