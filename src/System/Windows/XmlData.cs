using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace System.Windows
{
    /// <summary>
    /// A parsed XML node. Attribute lookups ignore case and only the first match is used.
    /// </summary>
    public class XmlData
    {
        /// <summary>
        /// What type is this element: "App", "Page", "Frame".
        /// If the element is a property (F.ex: Width="300"), the property name (Width) is also the "type" 
        /// </summary>
        public string Type;

        /// <summary>
        /// Parent XmlData Element
        /// </summary>
        public XmlData Parent;
        /// <summary>
        /// Root element, The element at the top
        /// </summary>
        public XmlData Root;

        /// <summary>
        /// Stores the element attributes: F.ex Width="300" will have a NameValuePair with Name="Width", Value="300"
        /// </summary>
        public List<NameValuePair> NameValues = new List<NameValuePair>();//stores attributes
        /// <summary>
        /// Child element. Example in <ResourcePage Width="500 Height="100">Hello World</ResourcePage> 
        /// ResourcePage will store the Width and height attribute property in element Children
        /// </summary>
        public List<XmlData> Children = new List<XmlData>();

        /// <summary>
        /// True if the XmlData element is a property: Width="300
        /// </summary>
        public bool IsProperty;//whether this data only holds name value pair or both name + childrens

        /// <summary>
        /// Removes only the first attribute whose name matches, ignoring case.
        /// </summary>
        public void Remove(string name)
        {
            name = name.ToLower();

            for (int i = 0; i < NameValues.Count; i++)
            {
                if (NameValues[i].Name.ToLower() == name)
                {
                    NameValues.RemoveAt(i);
                    return;
                }
            }
        }
        /// <summary>
        /// Returns null when no attribute matches, so callers must handle a missing key.
        /// </summary>
        public string GetValue(string name)
        {
            name = name.ToLower();

            for (int i = 0; i < NameValues.Count; i++)
            {
                if (NameValues[i].Name.ToLower() == name)
                {
                    return NameValues[i].Value;
                }
            }

            return null;
        }
    }


    public struct NameValuePair
    {
		public string Name;
		public string Value;
		
		public NameValuePair(string name, string value)
		{
			Name = name;
			Value = value;
		}
    }
}
