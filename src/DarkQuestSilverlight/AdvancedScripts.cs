/*
 * ConditionCheck and AdvancedScript both expose their child scripts through the IScripts property,
 * so code holding either can walk a script tree the same way. A Condition keeps a name, a set
 * flag, a value and the checks that watch it.
 */
#region Using Statements

using System.Collections.Generic;


#endregion

namespace DarkQuestSilverlight
{
	public class ConditionCheck : IScripts
	{
		public string Name;
		public string[] ConditionNames;
		public string[] ConditionValues;
		public Condition[] ConditionRefs;
		public AdvancedScript[] Scripts;

		public AdvancedScript[] IScripts
		{
			get
			{
				return Scripts;
			}
		}
	}

	public class Condition
	{
		public ConditionId Id;
		public string Name;
		public bool IsSet;
		public string Value;
		/// <summary>
		/// Not created here, so it stays null until something assigns a list.
		/// </summary>
		public List<ConditionCheck> Watchers;
	}

	public class ScriptVariable
	{
		public string Id;
		public string Name;
		public string Value;
	}

	public class AdvancedScript : IScripts
	{
		public AdvancedScriptId Id;
		public XmlNameValuePair[] NameValues;
		public AdvancedScript[] Subscripts;
		public ScriptVariable[] Variables;
		public XmlData InnerData;

		public AdvancedScript[] IScripts
		{
			get
			{
				return Subscripts;
			}
		}

		/// <summary>
		/// Scans the pairs in order with a case-sensitive comparison and returns the Value of the
		/// first matching Name, or null if none match. For example, pairs (range,3) and (range,5)
		/// give "3" for "range". NameValues must not be null.
		/// </summary>
		public string GetValue(string name)
		{
			for (int a = 0; a < NameValues.Length; a++)
			{
				if (NameValues[a].Name == name)
				{
					return NameValues[a].Value;
				}
			}
			return null;
		}
	}
}
