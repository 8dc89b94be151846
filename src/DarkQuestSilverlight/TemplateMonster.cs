using System;
using System.Collections.Generic;
using System.IO;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// Holds the templates read from the data files. Each Load adds one file; a template is an
	/// element with an Id, looked up by its element name (MapObject, GameObject, ScriptRef, Group,
	/// Advice) and that Id. A template carries all its own values; there is no inheritance. When
	/// an Id repeats, the one loaded first wins.
	/// </summary>
	public class TemplateMonster
	{
		List<XmlData> Roots = new List<XmlData>();
		Dictionary<string, XmlData> TemplatesByTypeAndId = new Dictionary<string, XmlData>();

		/// <summary>
		/// Adds the file's elements to those already loaded. The stream is left open.
		/// </summary>
		public void Load(Stream stream)
		{
			XmlData root = AppHelpers.LoadXmlDataFromFileContents(stream);
			if (root == null)
				return;

			Roots.Add(root);
			AddTemplates(root);
		}

		/// <summary>
		/// Indexes the node and its subtree depth-first, node before children, the order
		/// AppHelpers.FindXmlNodeWithTypeAndId searches in.
		/// </summary>
		void AddTemplates(XmlData xml)
		{
			string id = xml.GetValue("Id");
			if (id != null)
			{
				string key = xml.Type + "\n" + id;
				if (!TemplatesByTypeAndId.ContainsKey(key))
					TemplatesByTypeAndId.Add(key, xml);
			}

			for (int i = 0; i < xml.Children.Count; i++)
				AddTemplates(xml.Children[i]);
		}

		/// <summary>
		/// Type and id match case-sensitively. Returns null when there is no such template.
		/// </summary>
		public XmlData FindTemplate(string type, string id)
		{
			XmlData result = null;
			if (id != null)
				TemplatesByTypeAndId.TryGetValue(type + "\n" + id, out result);
			return result;
		}

		/// <summary>
		/// Every element of the type in all loaded files, in file and document order.
		/// </summary>
		public List<XmlData> FindAllTypes(string type)
		{
			List<XmlData> list = new List<XmlData>();
			for (int i = 0; i < Roots.Count; i++)
				AppHelpers.FindAllXmlTypes(type, Roots[i], list);
			return list;
		}

		/// <summary>
		/// Every element of the type below root, not root itself.
		/// </summary>
		public List<XmlData> FindAllTypes(XmlData root, string type)
		{
			List<XmlData> list = new List<XmlData>();
			AppHelpers.FindAllXmlTypes(type, root, list);
			return list;
		}

		/// <summary>
		/// Each attribute sets the public field of the same name, parsed as
		/// AppHelpers.SetVariableFromField does. Attributes naming no field are skipped, and fields
		/// not named keep their values, so a template and then an instance entry can be applied in
		/// turn.
		/// </summary>
		public void SetTemplateValuesOnObject(object target, XmlData xml)
		{
			List<string[]> pairs = new List<string[]>(xml.NameValues.Count);
			for (int i = 0; i < xml.NameValues.Count; i++)
				pairs.Add(new string[] { xml.NameValues[i].Name, xml.NameValues[i].Value });

			AppHelpers.SetObjectFields(target, pairs);
		}

		/// <summary>
		/// Builds a power or item from its GameObject template. Each child element naming a
		/// component class adds that component: a ScriptComponent takes the element as its
		/// Scripts, any other component takes the element's values. Returns null for an unknown id.
		/// </summary>
		public GameObject CreateGameObject(string id)
		{
			XmlData xml = FindTemplate("GameObject", id);
			if (xml == null)
				return null;

			GameObject result = new GameObject();
			SetTemplateValuesOnObject(result, xml);

			for (int i = 0; i < xml.Children.Count; i++)
			{
				Type componentType = Type.GetType(typeof(GameObjectComponent).Namespace + "." + xml.Children[i].Type);
				if (componentType == null || !typeof(GameObjectComponent).IsAssignableFrom(componentType))
					continue;

				object component = result.AddComponent(componentType);
				ScriptComponent script = component as ScriptComponent;
				if (script != null)
					script.Scripts = xml.Children[i];
				else
					SetTemplateValuesOnObject(component, xml.Children[i]);
			}

			return result;
		}

		/// <summary>
		/// True when the GameObject template has a child element of that component type.
		/// </summary>
		public bool IsTemplateIdOfType(string id, string componentType)
		{
			XmlData xml = FindTemplate("GameObject", id);
			return xml != null && xml.GetFirstChildType(componentType) != null;
		}

		/// <summary>
		/// One script per child element: the element name is its AdvancedScriptId (None when it
		/// names none), its attributes are the name/value pairs and its children the subscripts,
		/// which stay null when it has none.
		/// </summary>
		public AdvancedScript[] CreateNestedScriptFromTemplate(XmlData xml)
		{
			AdvancedScript[] scripts = new AdvancedScript[xml.Children.Count];
			for (int i = 0; i < scripts.Length; i++)
			{
				XmlData child = xml.Children[i];
				AdvancedScript script = new AdvancedScript();
				Enum.TryParse(child.Type, out script.Id);
				script.NameValues = child.NameValues.ToArray();
				script.InnerData = child;
				if (child.Children.Count > 0)
					script.Subscripts = CreateNestedScriptFromTemplate(child);
				scripts[i] = script;
			}
			return scripts;
		}
	}
}
