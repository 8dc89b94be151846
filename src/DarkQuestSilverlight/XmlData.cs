/*
 * A tree of element nodes, each with a type, an ordered list of name/value attributes and child
 * nodes. Attribute and type lookups compare lower-cased text, so they ignore case. Read and
 * Write(BinaryWriter) share one recursive layout: type, attribute count and pairs, then child
 * count and children. Write(CustomStringBuilder) emits XML-style markup. Neither Read nor Write
 * sets Parent or Root.
 */
using System;
using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	public class XmlData
	{
		public string Type;
		public XmlData Parent;
		public XmlData Root;
		public List<XmlNameValuePair> NameValues = new List<XmlNameValuePair>();
		public List<XmlData> Children = new List<XmlData>();

		/// <summary>
		/// Removes only the first matching attribute and does nothing when none matches.
		/// </summary>
		public void Remove(string name)
		{
			name = name.ToLower();

			for (int a = 0; a < this.NameValues.Count; a++)
			{
				if (this.NameValues[a].Name.ToLower() == name)
				{
					this.NameValues.RemoveAt(a);
					return;
				}
			}
		}

		/// <summary>
		/// Walks the tree depth-first, visiting each parent before its children, and adds every
		/// node whose "Id" attribute equals id under a case-sensitive comparison. A null id matches
		/// every node that has no Id.
		/// </summary>
		public void AddXmlWithId(string id, List<XmlData> xmlList)
		{
			string itemId = this.GetValue("Id");
			if (itemId == id)
				xmlList.Add(this);

			if (this.Children.Count > 0)
			{
				for (int a = 0; a < this.Children.Count; a++)
				{
					this.Children[a].AddXmlWithId(id, xmlList);
				}
			}
		}

		/// <summary>
		/// Returns the first direct child of that type, ignoring case, or null; grandchildren are
		/// not searched.
		/// </summary>
		public XmlData GetFirstChildType(string type)
		{
			type = type.ToLower();

			for (int a = 0; a < this.Children.Count; a++)
			{
				if (this.Children[a].Type.ToLower() == type)
				{
					return this.Children[a];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first matching attribute's value, or null when the name is absent.
		/// </summary>
		public string GetValue(string name)
		{
			name = name.ToLower();

			for (int a = 0; a < this.NameValues.Count; a++)
			{
				if (this.NameValues[a].Name.ToLower() == name)
				{
					return this.NameValues[a].Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Appends to the existing attribute and child lists, so it expects a freshly created node.
		/// </summary>
		public void Read(System.IO.BinaryReader reader)
		{
			this.Type = reader.ReadString();

			int nameValuesCount = reader.ReadInt32();
			for (int a = 0; a < nameValuesCount; a++)
			{
				string name = reader.ReadString();
				string value = reader.ReadString();
				this.NameValues.Add(new XmlNameValuePair(name, value));
			}

			int childrenCount = reader.ReadInt32();
			for (int a = 0; a < childrenCount; a++)
			{
				XmlData tempData = new DarkQuestSilverlight.XmlData();
				tempData.Read(reader);
				this.Children.Add(tempData);
			}
		}

		public void Write(System.IO.BinaryWriter writer)
		{
			writer.Write(this.Type);
			writer.Write(this.NameValues.Count);
			for (int a = 0; a < this.NameValues.Count; a++)
			{
				writer.Write(this.NameValues[a].Name);
				writer.Write(this.NameValues[a].Value);
			}

			writer.Write(this.Children.Count);
			if (this.Children.Count > 0)
			{
				for (int a = 0; a < this.Children.Count; a++)
				{
					this.Children[a].Write(writer);
				}
			}
		}

		/// <summary>
		/// Each element starts on a new line with "\n\r\t", and attribute values are appended as
		/// they are. A node without children closes itself; for example, type Item with Id sword
		/// gives &lt;Item Id="sword"  /&gt;.
		/// </summary>
		public void Write(CustomStringBuilder textBuilder)
		{
			textBuilder.Append("\n\r\t");
			textBuilder.Append("<");
			textBuilder.Append(this.Type);
			textBuilder.Append(" ");
			for (int a = 0; a < this.NameValues.Count; a++)
			{
				textBuilder.Append(this.NameValues[a].Name);
				textBuilder.Append("=\"");
				textBuilder.Append(this.NameValues[a].Value);
				textBuilder.Append("\" ");
			}

			if (this.Children.Count > 0)
			{
				textBuilder.Append(" >");
				for (int a = 0; a < this.Children.Count; a++)
				{
					this.Children[a].Write(textBuilder);
				}
				textBuilder.Append("\n\r</");
				textBuilder.Append(this.Type);
				textBuilder.Append(">");
			}
			else
			{
				textBuilder.Append(" />");
			}
		}
	}

	public struct XmlNameValuePair
	{
		public string Name;
		public string Value;

		public XmlNameValuePair(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		/// <summary>
		/// Because this is a struct, SetValue changes only the variable it is called on. An entry
		/// read from a List is a copy, so the list keeps its old value.
		/// </summary>
		public void SetValue(string value)
		{
			this.Value = value;
		}
	}
}
