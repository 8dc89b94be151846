/*
 * Runs XML-described scripts attached to a game object. RaiseEvent finds the top-level entries
 * whose Id matches an event name and walks their nodes. RecursiveFunctionCall decides which nodes
 * run. ScriptFunction turns a node's Variable children into arguments and dispatches on the node's
 * Id to one of many small game actions or selectors. Per-activation state (the Activator, the map
 * area and the TargetLocations slots) is reset by ClearValues and read by the selectors, so
 * callers reset and fill it before raising an event. Many actions write shared session data such
 * as the game state, dialogue speeches, defenders and rolls, and store this component in
 * Session.Data.Script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using DarkQuestSilverlight.Controls;

namespace DarkQuestSilverlight
{
	#region ScriptComponent
	/// <summary>
	/// Owner comes from the GameObjectComponent base and is the object the script is attached to.
	/// It is what a "Self" variable and SelectFromSelf resolve to.
	/// </summary>
	public class ScriptComponent : GameObjectComponent
	{
		/// <summary>
		/// Root XML node whose direct children are event entries, matched by their "Id" value in
		/// RaiseEvent, plus top-level "RollNumber" entries read by OnCounterChanged. It must be set
		/// before either method is called.
		/// </summary>
		public XmlData Scripts;
		/// <summary>
		/// The object that set the script off. RollDialogueResults overwrites it with each matching
		/// roller, and the new value stays in place after that method returns.
		/// </summary>
		public MapObject Activator;
		public MapArea MapAreaRef;
		/// <summary>
		/// Indexed slots read by the SelectFrom...Slot functions and
		/// SelectFromActivatorForwardOffset. RaiseTrigger puts the triggering tile's position in
		/// slot 0.
		/// </summary>
		public List<GridCell> TargetLocations = new List<GridCell>();
		public Dictionary<string, object> DynamicVariables = new Dictionary<string, object>();

		/// <summary>
		/// Resets per-activation state before an event is raised. IncreaseCounter and RaiseTrigger
		/// call it on the target component so that earlier target slots do not leak into the new
		/// run.
		/// </summary>
		public void ClearValues(MapObject activator, MapArea area)
		{
			TargetLocations.Clear();
			Activator = activator;
			MapAreaRef = area;
			DynamicVariables.Clear();
		}		

		/// <summary>
		/// Walks one script node. A "ConditionalEntry" or "Function" node runs itself, and a "Roll"
		/// node runs its matching "RollNumber" children. After that, the node's "Function" and
		/// "Roll" children are walked, except the "Function" children of a "RandomEntry" function,
		/// which RandomEntry runs itself.
		/// </summary>
		private void RecursiveFunctionCall(XmlData function)
		{
			if (function.Type == "ConditionalEntry")
			{
				ScriptFunction(function);
			}

			if (function.Type == "Function")
			{
				ScriptFunction(function);
			}

			if (function.Type == "Roll")
			{
				// The die size is read from the Roll node's "Sides" value. A missing or
				// non-numeric value skips the roll entirely, but the node's Function and Roll
				// children are still walked by the loop below.
				string sides = function.GetValue("Sides");
				if (sides != null)
				{
					int sidesValue = 0;
					if (int.TryParse(sides, out sidesValue))
					{
						// Random.Next excludes its upper bound, so adding 1 makes the roll run
						// from 1 to Sides inclusive. For example, Sides "6" gives Next(1, 7),
						// which yields 1 to 6.
						int roll = AppData.Session.Random.Next(1, sidesValue + 1);

						for (int i = 0; i < function.Children.Count; i++)
						{
							if (function.Children[i].Type == "RollNumber")
							{
								string min = function.Children[i].GetValue("Min");
								string max = function.Children[i].GetValue("Max");

								int minValue = 1;
								int maxValue = 1;
								// When parsing fails, TryParse writes 0 and does not keep the
								// preset 1. So a RollNumber with no Max gets bounds of 1 and 0 and
								// matches no roll.
								int.TryParse(min, out minValue);
								int.TryParse(max, out maxValue);

								// Every RollNumber whose inclusive range holds the roll is walked,
								// so overlapping ranges can both run. For example, a roll of 4
								// runs both "1 to 4" and "4 to 6". The walk does not execute the
								// RollNumber itself; it walks that node's Function and Roll
								// children.
								if (roll >= minValue && roll <= maxValue)
								{
									RecursiveFunctionCall(function.Children[i]);
								}
							}
						}
					}
				}
			}

			// Nested functions run after their parent, because ScriptFunction above only reads
			// Variable children. RollNumber children of a Roll are not walked again here, since
			// only Function and Roll types pass this test.
			for (int i = 0; i < function.Children.Count; i++)
			{
				// The Function children of a RandomEntry function are skipped here because
				// RandomEntry already runs them itself when its chance succeeds. Walking them
				// again would run them even when the chance fails.
				if ((function.Children[i].Type == "Function" && !(function.Type == "Function" && function.GetValue("Id") == "RandomEntry")) || function.Children[i].Type == "Roll")
				{
					RecursiveFunctionCall(function.Children[i]);
				}
			}
		}

		/// <summary>
		/// Compares each top-level entry's "Id" with the enum member's name. Every matching entry
		/// runs, so two entries with the same Id both fire, in document order. Every child of a
		/// matching entry is handed to RecursiveFunctionCall whatever its type.
		/// </summary>
		public void RaiseEvent(AdvancedScriptEventId eventId)
		{
			for (int i = 0; i < Scripts.Children.Count; i++)
			{
				if (Scripts.Children[i].GetValue("Id") == eventId.ToString())
				{
					for (int j = 0; j < Scripts.Children[i].Children.Count; j++)
					{
						RecursiveFunctionCall(Scripts.Children[i].Children[j]);
					}
				}
			}
		}

		/// <summary>
		/// Reacts to a counter reaching a new value. It uses the same inclusive Min/Max test as a
		/// Roll, but only looks at top-level RollNumber entries of Scripts. For example, an entry
		/// with Min 3 and Max 3 runs only when the counter becomes 3. IncreaseCounter calls this
		/// after ClearValues.
		/// </summary>
		public void OnCounterChanged(int newValue)
		{
			for (int i = 0; i < Scripts.Children.Count; i++)
			{
				if (Scripts.Children[i].Type == "RollNumber")
				{
					string min = Scripts.Children[i].GetValue("Min");
					string max = Scripts.Children[i].GetValue("Max");

					int minValue = 1;
					int maxValue = 1;
					int.TryParse(min, out minValue);
					int.TryParse(max, out maxValue);

					if (newValue >= minValue && newValue <= maxValue)
					{
						RecursiveFunctionCall(Scripts.Children[i]);
					}
				}
			}
		}

		/// <summary>
		/// Resolves one Variable node to a value, checking in this order: "Self" gives Owner,
		/// "Activator" gives the Activator, a node with children gives the result of its first
		/// child function, and otherwise Value is parsed as a bool, then as an int, then kept as a
		/// string. For example, "true" becomes a boxed bool, "12" a boxed int and "Door" a string.
		/// With no Value and no children it returns null.
		/// </summary>
		private object ScriptVariable(XmlData xml, string variableName, string variableValue)
		{
			if (variableValue == "Self")
			{
				return Owner;
			}
			else if (variableValue == "Activator")
			{
				return Activator;
			}
			else if (xml.Children.Count > 0)
			{
				// Only the first child counts. Its function result becomes the variable's value,
				// which is how nested expressions such as Add of two selectors are built.
				return ScriptFunction(xml.Children[0]);
			}
			else if (variableValue != null)
			{
				int valueAsInt = 0;
				bool valueAsBool = false;
				if(bool.TryParse(variableValue,out valueAsBool))
					return valueAsBool;
				else if (int.TryParse(variableValue, out valueAsInt))
					return valueAsInt;
				else
					return variableValue;
			}

			return null;
		}		

		private object ScriptFunction(XmlData scriptFunction)
		{
			// The function to run comes from "Id", while a variable named "name" is stored in
			// name2. This keeps the two apart.
			string name = scriptFunction.GetValue("Id");			
			MapObject character = null;
			MapObject mapObject = null;
			MapObject attacker = null;
			MapObject defender = null;
			TargetAlignmentId[] targetAlignment = null;
			TargetGroupId[] targetGroup = null;
			int targetSlot = 0;
			int secondNumber = 0;
			int firstNumber = 0;
			int entryChance = 0;
			int min = 0;
			int max = 0;
			int gold = 0;

			// Every argument starts at a default, so a function whose Variable child is absent
			// gets that default. AttributeId.Count serves as the "no attribute" value that
			// AlterAttribute and SelectFromAttribute refuse.
			AttributeId attributeId = AttributeId.Count;
			DamageType damageType = DamageType.Physical;		
			int damageAmount = 0;
			GridCell position = new GridCell(0, 0);
			MapObject tile = null;
			string team = string.Empty;
			string powerId = string.Empty;
			int amount = 0;
			string name2 = string.Empty;
			string text = string.Empty;
			string variableName = string.Empty;
			string variableValue = string.Empty;
			string scriptName = string.Empty;
			int winSide = 0;
			int count = 0;
			int sides = 0;
			bool successOrFail = false;
			MapObjectType mapObjectType = MapObjectType.Floor;
			int offset = 0;
			object valueA = null;
			object valueB = null;
			int length = 0;
			TemporaryStatEffectUsageId temporaryEffectUsage = TemporaryStatEffectUsageId.None;
			string characterId = string.Empty;
			bool allowDefenseRoll = false;
			int maxBounces = 0;
			bool allowDiagonals = false;

			// Arguments are gathered from this node's "Variable" children only. Children of any
			// other type are ignored here. If two Variables share a name, the later one overwrites
			// the earlier.
			for (int i = 0; i < scriptFunction.Children.Count; i++)
			{				
				if (scriptFunction.Children[i].Type == "Variable")
				{
					string valueName = scriptFunction.Children[i].GetValue("Id");
					string value = scriptFunction.Children[i].GetValue("Value");					

					if (valueName == "character")
					{
						character = ScriptVariable(scriptFunction.Children[i], valueName, value) as MapObject;						
					}
					if (valueName == "mapObject")
					{
						mapObject = ScriptVariable(scriptFunction.Children[i], valueName, value) as MapObject;
					}
					else if (valueName == "attacker")
					{
						attacker = ScriptVariable(scriptFunction.Children[i], valueName, value) as MapObject;
					}
					else if (valueName == "defender")
					{
						defender = ScriptVariable(scriptFunction.Children[i], valueName, value) as MapObject;
					}
					else if (valueName == "valueA")
					{
						valueA = ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "valueB")
					{
						valueB = ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "targetGroup")
					{
						// A comma- or space-separated list of enum names, parsed ignoring case.
						// Empty pieces are dropped, so "A, B" and "A,,B" both give two entries. An
						// unknown name makes Enum.Parse throw.
						string[] array = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						targetGroup = new TargetGroupId[array.Length];
						for (int j = 0; j < targetGroup.Length; j++)
						{
							targetGroup[j] = (TargetGroupId)Enum.Parse(typeof(TargetGroupId), array[j], true);
						}
					}
					else if (valueName == "targetAlignment")
					{
						string[] array = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
						targetAlignment = new TargetAlignmentId[array.Length];
						for (int j = 0; j < targetAlignment.Length; j++)
						{
							targetAlignment[j] = (TargetAlignmentId)Enum.Parse(typeof(TargetAlignmentId), array[j], true);
						}
					}
					else if (valueName == "targetSlot")
					{
						// These casts unbox. The Value must parse as an int, or the child function
						// must return a boxed int. A null or a value of another type throws at
						// this point.
						targetSlot = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);						
					}
					else if (valueName == "winSides")
					{
						winSide = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "count")
					{
						count = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "min")
					{
						min = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "length")
					{
						length = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "allowDefenseRoll")
					{
						allowDefenseRoll = (bool)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "successOrFail")
					{
						successOrFail = (bool)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "sides")
					{
						sides = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "offset")
					{
						offset = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "amount")
					{
						amount = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}					
					else if (valueName == "max")
					{
						max = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}					
					else if (valueName == "powerId")
					{
						// ScriptVariable hands back a bool or int for text that parses as one, so
						// a string argument such as powerId, name or text must not look like a
						// number or "true"/"false" for this cast to work.
						powerId = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "characterId")
					{
						characterId = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "entryChance")
					{
						entryChance = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "firstNumber")
					{
						firstNumber = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);											
					}
					else if (valueName == "secondNumber")
					{
						secondNumber = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);						
					}
					else if (valueName == "maxBounces")
					{
						maxBounces = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);						
					}
					else if (valueName == "allowDiagonals")
					{
						allowDiagonals = (bool)ScriptVariable(scriptFunction.Children[i], valueName, value);						
					}
					else if (valueName == "gold")
					{
						gold = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);						
					}
					else if (valueName == "attributeId")
					{
						// Enum-valued arguments are parsed straight from the raw Value, ignoring
						// case. They never go through ScriptVariable, so they cannot come from a
						// child function.
						attributeId = (AttributeId)Enum.Parse(typeof(AttributeId), value, true);						
					}
					else if (valueName == "usageId")
					{
						temporaryEffectUsage =(TemporaryStatEffectUsageId)Enum.Parse(typeof(TemporaryStatEffectUsageId), value, true);
					}
					else if (valueName == "type")
					{
						mapObjectType = (MapObjectType)Enum.Parse(typeof(MapObjectType), value, true);
					}
					
					else if (valueName == "damageAmount")
					{
						damageAmount = (int)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "damageType")
					{
						damageType = (DamageType)Enum.Parse(typeof(DamageType), value, true);						
					}
					else if (valueName == "position")
					{
						// A position written inline is built from the Value string. A position
						// computed by a child function may return either a map object, whose
						// Position is used, or a boxed GridCell, which is unboxed.
						if (scriptFunction.Children[i].Children.Count == 0)
						{
							position = new GridCell(value);
						}
						else
						{
							object obj = ScriptVariable(scriptFunction.Children[i], valueName, value);
							if (obj is MapObject)
							{
								position = ((MapObject)obj).Position;								
							}
							else
							{
								position = (GridCell)obj;
							}
						}
					}					
					else if (valueName == "tile")
					{
						tile = ScriptVariable(scriptFunction.Children[i], valueName, value) as MapObject;
					}
					else if (valueName == "team")
					{
						team = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "name")
					{
						name2 = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "text")
					{
						text = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "variableName")
					{
						variableName = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
					else if (valueName == "variableValue")
					{
						// Kept as the raw string rather than resolved, because SetVariableValue
						// parses it into the object's boolean field itself.
						variableValue = value;
					}
					else if (valueName == "scriptName")
					{
						scriptName = (string)ScriptVariable(scriptFunction.Children[i], valueName, value);
					}
				}
			}

			// The dispatch is on the function Id, and the first matching name wins. Only selector
			// and arithmetic functions set returnVariable. Actions and unknown Ids leave it null,
			// which a parent Variable receives as its value.
			object returnVariable = null;
			if (name == "EndTurn") EndTurn(character);
			else if (name == "Attack") Attack(attacker, defender);
			else if (name == "PickAttackTarget") PickAttackTarget(character);
			else if (name == "SelectFromTargetGroupAlignmentSlot") returnVariable = SelectFromTargetGroupAlignmentSlot(targetGroup, targetAlignment, targetSlot);
			else if (name == "SelectFromTargetGroupSlot") returnVariable = SelectFromTargetGroupSlot(targetGroup, targetSlot);
			else if (name == "SelectFromTargetLocationSlot") returnVariable = SelectFromTargetLocationSlot(targetSlot);
			else if (name == "Multiply") returnVariable = Mulitply(firstNumber, secondNumber);
			else if (name == "Add") returnVariable = Add(firstNumber, secondNumber);
			else if (name == "Subtract") returnVariable = Subtract(firstNumber, secondNumber);
			else if (name == "Divide") returnVariable = Divide(firstNumber, secondNumber);
			else if (name == "SelectFromAttribute") returnVariable = SelectFromAttribute(attributeId, character);
			else if (name == "LaunchProjectile") LaunchProjectile(damageType, damageAmount, attacker, defender);
			else if (name == "AlterPosition") AlterPosition(character, tile);
			else if (name == "HeroismPotion") HeroismPotion(character);
			else if (name == "RetaliationBlade") RetaliationBlade(character);
			else if (name == "Disarm") Disarm(tile);
			else if (name == "StartCutscene") StartCutscene();
			else if (name == "EndCutscene") EndCutscene();
			else if (name == "JoinTeam") JoinTeam(character, team);
			else if (name == "Random") returnVariable = RandomValue(min, max);
			else if (name == "DropCoins") DropCoins(gold, position);			
			else if (name == "DropPower") DropPower(powerId, position);	
			else if (name == "DropItem") DropItem(powerId, position);
			else if (name == "RandomEntry") RandomEntry(entryChance, scriptFunction);
			else if (name == "SelectRandomVariableValue") returnVariable = SelectRandomVariableValue(scriptFunction);
			else if (name == "AlterAttribute") AlterAttribute(amount, attributeId, character);
			else if (name == "AlterHealth") AlterHealth(amount, character);
			else if (name == "Damage") Damage(damageAmount, damageType, attacker, defender, allowDefenseRoll);
			else if (name == "FindByName") returnVariable = FindByName(name2);
			else if (name == "AlterTemporaryAttribute") AlterTemporaryAttribute(amount, attributeId, character, length, temporaryEffectUsage);
			else if (name == "BeginDialogue") BeginDialogue();
			else if (name == "Speech") Speech(name2, text);
			else if (name == "CharacterTalk") CharacterTalk(character, text);
			else if (name == "SetVariableValue") SetVariableValue(mapObject, variableName, variableValue);
			else if (name == "ExecuteScript") ExecuteScript(scriptName);
			else if (name == "PlaySound") PlaySound(name2);
			else if (name == "SelectFromSelf") returnVariable = SelectFromSelf();
			else if (name == "SelectFromActivator") returnVariable = SelectFromActivator();
			else if (name == "SelectFromDefender") returnVariable = SelectFromDefender();
			else if (name == "RewardLuckyStar") LuckyStarReward();
			else if (name == "PrintText") PrintText(text);
			else if (name == "SkullText") SkullText(text);
			else if (name == "Intervention") Intervention(character);		
			else if (name == "RollDialogue") RollDialogue(character, sides);
			else if (name == "RollDialogueResults") RollDialogueResults(scriptFunction);
			else if (name == "GainGold") GainGold(amount, character);
			else if (name == "SingleRoll") returnVariable = SingleRoll(sides);
			else if (name == "DiceRoll") returnVariable = DiceRoll(winSide, sides, count);
			else if (name == "LaunchImpactProjectile") LaunchImpactProjectile(attacker, defender);
			else if (name == "LaunchBounceProjectile") LaunchBounceProjectile(attacker, defender,maxBounces, allowDiagonals);
			else if (name == "SelectFromActivatorForwardOffset") returnVariable = SelectFromActivatorForwardOffset(offset, mapObjectType);
			else if (name == "RaiseTrigger") RaiseTrigger(tile);
			else if (name == "AzkallorAmuse") AzkallorAmuse();
			else if (name == "IncreaseCounter") IncreaseCounter(name2);
			else if (name == "CenterCamera") CenterCamera(position);
			else if (name == "RevealRoom") RevealRoom(position);
			else if (name == "GetName") returnVariable = GetName(mapObject);
			else if (name == "CompareValues") CompareValues(valueA, valueB);
			else if (name == "CompareFunction") CompareFunction(successOrFail);
			else if (name == "ShowUnhappy") ShowUnhappy(character);		
			else if (name == "ShowHappy") ShowHappy(character);					
			else if (name == "ShowAttack") ShowAttack(character);
			else if (name == "FinalBossDefeated") FinalBossDefeated();
			else if (name == "IsBlockingAttacksThisTurn") IsBlockingAttacksThisTurn(character);
			else if (name == "IsBlockingMagicThisTurn") IsBlockingMagicThisTurn(character);
			else if (name == "IsCharmedThisTurn") IsCharmedThisTurn(character);
			else if (name == "IsBlindedThisTurn") IsBlindedThisTurn(character);
			else if (name == "ShowSuprised") ShowSuprised(character);
			else if (name == "PlaySound") PlaySound(name2);		
			else if (name == "UseWeapon") UseWeapon(character);
			else if (name == "EndGame") EndGame();
			else if (name == "PowerUp") PowerUp(character);
			else if (name == "LearnPower") LearnPower(powerId,character);
			else if (name == "SpawnCharacter") SpawnCharacter(characterId, position);
			else if (name == "SpawnObjectOnTile") SpawnObjectOnTile(name2, tile);			
			else if (name == "IsMapobjectEnemyWithTeam") returnVariable = IsMapobjectEnemyWithTeam(mapObject, team);
			else if (name == "SelfPosition") returnVariable= SelfPosition();
			else if (name == "SelectFromDynamicVariable") returnVariable = SelectFromDynamicVariable(name2);
			else if (name == "SummonSphereOfJudgement") returnVariable = SummonSphereOfJudgement(character);
			else if (name == "PerformActionOnTile") PerformActionOnTile(position);
			else if (name == "AlterMovementPool") AlterMovementPool(character, amount);
			else if (name == "ExtraAttackDamage") ExtraAttackDamage(character, amount);

			return returnVariable;
		}

		void PerformActionOnTile(GridCell position)
		{
			MapObject tile = null;
			// Works out which interaction the Activator would have with that cell. The tile found
			// there comes back through the ref argument, and then that interaction is carried out.
			TileInteractionId action = AppSupportFunctions.DetermineInteractionTypeWithTile(Activator, position, ref tile);
			AppSupportFunctions.PerformActionOnTile(Activator, position, tile, action);
		}

		void AlterMovementPool(MapObject character, int amount)
		{
			if (character == null) return;
			character.MovementPoolRemaining += amount;
		}

		void RevealRoom(GridCell position)
		{
			// The traversed flags must cover every tile of the area so the visibility walk can
			// mark cells it has already visited.
			bool[] traversed = new bool[MapAreaRef.Tiles.Length];
			GridCell newPosition = AppHelpers.GetRelativePosition(position, MapAreaRef);
			AppSupportFunctions.TraverseVisibilityLoop(MapAreaRef, newPosition, MapAreaRef.TilesVisible, MapAreaRef.TilesDiscovered, traversed);
			// Cells are stored row-major. For example, with Width 20 the relative cell (3, 2) is
			// at index 2 * 20 + 3 = 43. The starting cell itself is marked discovered and visible
			// after the walk.
			MapAreaRef.TilesDiscovered[newPosition.Y * MapAreaRef.Width + newPosition.X] = true;
			MapAreaRef.TilesVisible[newPosition.Y * MapAreaRef.Width + newPosition.X] = true;
		}

		void CompareValues(object valueA, object valueB)
		{
			// Uses object.Equals on the boxed values. A boxed int 5 equals another boxed int 5,
			// but the int 5 does not equal the string "5". valueA must not be null. The result
			// raises a follow-up event on this same component.
			if (valueA.Equals(valueB))
			{
				RaiseEvent( AdvancedScriptEventId.OnCompareSuccess);
			}
			else
			{
				RaiseEvent(AdvancedScriptEventId.OnCompareFailed);
			}
		}

		/// <summary>
		/// Branches on a bool argument, often computed by a child function, and raises the success
		/// or failure event on this component.
		/// </summary>
		void CompareFunction(bool successOrFail)
		{
			if (successOrFail)
			{
				RaiseEvent(AdvancedScriptEventId.OnCompareSuccess);
			}
			else
			{
				RaiseEvent(AdvancedScriptEventId.OnCompareFailed);
			}
		}

		void PlaySound(string name)
		{
			AppAudio.PlaySfx(name);
		}

		void CenterCamera(GridCell position)
		{							
			System.Windows.App.Singleton.MainPage.GameControl.MapControl.CenterToObject(position,CenterAnimationId.Default);
		}

		void IncreaseCounter(string name)
		{
			// Every counter in the map whose Id matches is incremented. Its own script is then
			// reset with this activator and area and told the new value.
			for (int i = 0; i < AppData.Session.Map.Counters.Count; i++)
			{
				if (AppData.Session.Map.Counters[i].Id == name)
				{
					AppData.Session.Map.Counters[i].Value++;
					AppData.Session.Map.Counters[i].Script.ClearValues(Activator, MapAreaRef);
					AppData.Session.Map.Counters[i].Script.OnCounterChanged(AppData.Session.Map.Counters[i].Value);
				}
			}
		}

		void AzkallorAmuse()
		{
			if (AppData.Session.State != InGameStateId.Dialogue)
			{						
				string text = "Haha!";
				// The draw is 0 to 3. Only 0 and 1 replace the text, so "Haha!" is used for both 2
				// and 3, which is half of the outcomes. Nothing is said while a dialogue is
				// running.
				int rnd = AppData.Session.Random.Next(0, 4);
				if (rnd == 0) text = "Pathetic!";
				if (rnd == 1) text = "Amusing!";
				AppData.Session.Azkallor.ParallelSpeech(text);
			}
		}

		/// <summary>
		/// For each RollNumber range, checks every roller's stored roll. It relies on Rollers and
		/// RollNumbers being parallel lists, as RollDialogue fills them.
		/// </summary>
		void RollDialogueResults(XmlData function)
		{
			for (int i = 0; i < function.Children.Count; i++)
			{
				if (function.Children[i].Type == "RollNumber")
				{
					string min = function.Children[i].GetValue("Min");
					string max = function.Children[i].GetValue("Max");

					int minValue = 1;
					int maxValue = 1;
					int.TryParse(min, out minValue);
					int.TryParse(max, out maxValue);
					for (int j = 0; j < AppData.Session.Data.Rollers.Count; j++)
					{
						if (AppData.Session.Data.RollNumbers[j] >= minValue && AppData.Session.Data.RollNumbers[j] <= maxValue)
						{
							// Each matching roller becomes the Activator before the range's
							// functions are walked, so "Activator" variables inside refer to that
							// roller.
							Activator = AppData.Session.Data.Rollers[j];
							RecursiveFunctionCall(function.Children[i]);
						}
					}
				}
			}
		}

		void FinalBossDefeated()
		{
			AppData.Session.Data.BossDefeated = true;
		}		

		void PowerUp(MapObject character)
		{
			if (character == null) return;
			character.IsPowerUp = true;
		}

		void IsBlindedThisTurn(MapObject character)
		{
			if (character == null) return;
			character.IsBlindedThisTurn = true;
		}		

		void IsCharmedThisTurn(MapObject character)
		{
			if (character == null) return;
			character.IsCharmedThisTurn = true;
		}

		void ExtraAttackDamage(MapObject character, int amount)
		{
			if (character == null) return;
			// The bonus goes to the session-wide AttackSkullsExtra, not to the character. The
			// character is only checked for null. The Launch...Projectile methods reset this total
			// to 0.
			AppData.Session.Data.AttackSkullsExtra += amount;
		}

		void IsBlockingMagicThisTurn(MapObject character)
		{
			if (character == null) return;
			// Charges are counted, so two calls in one turn give two charges. The other status
			// functions nearby only set a flag.
			character.BlockMagicCharges++;
		}		

		void IsBlockingAttacksThisTurn(MapObject character)
		{
			if (character == null) return;
			character.IsBlockingAttacksThisTurn = true;
		}

		void ShowSuprised(MapObject character)
		{
			if (character == null) return;
			// All four emotion displays set their timer to the same 1.2.
			character.SuprisedTimer = 1.2f;
		}

		void ShowHappy(MapObject character)
		{
			if (character == null) return;
			character.HappyTimer = 1.2f;
		}

		void ShowAttack(MapObject character)
		{
			if (character == null) return;
			character.AttackingTimer = 1.2f;
		}

		void ShowUnhappy(MapObject character)
		{
			if (character == null) return;
			character.UnhappyTimer = 1.2f;
		}

		void UseWeapon(MapObject character)
		{
		}

		void Intervention(MapObject character)
		{			
			// The component is stored in the session before the intervention begins.
			AppData.Session.Data.Script = this;
			AppSupportFunctions.BeginAzkallorIntervention(character, AzkallorInterventionId.Custom);
		}

		void RollDialogue(MapObject character, int sides)
		{
			// Exactly one roller is registered, with one roll from 1 to sides inclusive. For
			// example, sides 20 gives 1 to 20. The session is then put in the Roll state.
			AppData.Session.Data.Rollers.Clear();
			AppData.Session.Data.Rollers.Add(character);
			AppData.Session.Data.RollNumbers.Clear();
			AppData.Session.Data.Script = this;
			for (int i = 0; i < AppData.Session.Data.Rollers.Count; i++)
				AppData.Session.Data.RollNumbers.Add(AppData.Session.Random.Next(1, sides + 1));			

			AppData.Session.State = InGameStateId.Roll;
		}

		void PrintText(string text)
		{
			// The text appears at the Activator. Without one, it appears at the Owner when the
			// Owner is a map object, or at cell (0, 0) when it is not. It is skipped only when
			// both are null.
			GridCell position = new GridCell(0, 0);
			if (Activator != null)
				position = Activator.Position;
			else if (Owner != null)
			{
				MapObject o = Owner as MapObject;
				if (o != null)
					position = o.Position;
			}
			else
			{
				return;
			}
			System.Windows.App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(text,position);
		}

		void SkullText(string text)
		{
			AppData.Session.Azkallor.CustomSkullRollText = text;
		}

		void ExecuteScript(string scriptName)
		{
			// The named script is looked up as a "ScriptRef" template and walked as a root node.
			// An unknown name does nothing.
			XmlData s = (XmlData)AppData.Templates.FindTemplate("ScriptRef", scriptName);

			if (s != null)
			{
				RecursiveFunctionCall(s);
			}
		}
		GameObject SelectFromSelf()
		{
			return Owner;
		}

		GameObject SelectFromActivator()
		{
			return Activator;
		}

		/// <summary>
		/// Returns the first recorded defender, or null when none has been recorded.
		/// </summary>
		GameObject SelectFromDefender()
		{
			if (AppData.Session.Data.Defenders.Count < 1)
				return null;

			return AppData.Session.Data.Defenders[0];
		}

		GameObject SelectFromActivatorForwardOffset(int offset, MapObjectType type)
		{
			// The forward direction points from the Activator toward target slot 0, clamped to
			// -1..1 on each axis. For example, Activator (2,2) and target (5,1) give (3,-1), which
			// clamps to (1,-1). With offset 2 the cell checked is (4,0). It needs at least one
			// target location and an Activator.
			GridCell directionForwardRelative = TargetLocations[0] - Activator.Position;
			if (directionForwardRelative.X > 1) directionForwardRelative.X = 1;
			if (directionForwardRelative.Y > 1) directionForwardRelative.Y = 1;
			if (directionForwardRelative.X < -1) directionForwardRelative.X = -1;
			if (directionForwardRelative.Y < -1) directionForwardRelative.Y = -1;
			GridCell newPosition = Activator.Position+directionForwardRelative*offset;
			List<MapObject> tiles = AppSupportFunctions.TilesAt(newPosition,Activator.MapAreaRef);
			// Returns the first object on that cell whose type matches, or null when there is
			// none.
			for (int i = 0; i < tiles.Count; i++)
			{
				if (tiles[i].Type == type)
				{
					return tiles[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Sets up a skull-of-fate intervention on one hero. A given character is used as is.
		/// Otherwise a hero is picked at random from those that are not hidden, not exited and not
		/// dead. It always returns null. With no valid hero nothing is set up.
		/// </summary>
		public static object SummonSphereOfJudgement(MapObject character)
		{
			AppData.Session.Azkallor.InterventionHeroes.Clear();

			List<MapObject> validHeroes = new List<MapObject>();
			if (character != null)
			{
				validHeroes.Add(character);
			}
			else
			{
				for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
				{
					if (AppData.Session.HeroRefs[i].IsHidden == true)
						continue;
					if (AppData.Session.HeroRefs[i].IsExitedDungeon == true)
						continue;
					if (AppData.Session.HeroRefs[i].IsDead == true)
						continue;

					validHeroes.Add(AppData.Session.HeroRefs[i]);
				}
			}

			if (validHeroes.Count > 0)
			{
				MapObject hero = validHeroes[AppData.Session.Random.Next(0, validHeroes.Count)];
				AppData.Session.Azkallor.IntervetionTable.Clear();
				// A dead hero can only reach this point when passed in explicitly, since the
				// random pool skips dead heroes.
				if (hero.IsDead == true)
				{
					AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.RiseDead);
					AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.NothingHappens);
				}
				else
				{
					AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.LoseGold);
					AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.LoseTurn);
					AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.LoseTurnActions);

					if (hero.Health > 1)
					{
						// Lose1Health is added twice, so it fills two places in the table. It is
						// offered only when the hero has more than 1 health.
						AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.Lose1Health);
						AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.Lose1Health);
					}

					// Healing is offered only when current health is below the effective Life
					// attribute.
					if (hero.Health < AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, hero))
						AppData.Session.Azkallor.IntervetionTable.Add(AzkallorInterventionId.Gain1HealthPoint);
				}

				AppSupportFunctions.BeginAzkallorIntervention(hero, AzkallorInterventionId.None);
				AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData() { MapObjectName = "Azkallor", Text = hero.Name + ", roll the skull of fate..." });
			}

			return null;
		}		

		/// <summary>
		/// Reads a named value from the owner object's own DynamicVariables list, not from this
		/// component's dictionary. It returns the first entry with that name, or null.
		/// </summary>
		object SelectFromDynamicVariable(string name)
		{
			MapObject owner = Owner as MapObject;

			if (owner == null)
				return null;

			if (owner.DynamicVariables == null)
				return null;

			for (int i = 0; i < owner.DynamicVariables.Count; i++)
			{
				if (owner.DynamicVariables[i].Name == name)
				{
					return owner.DynamicVariables[i].Value;
				}
			}

			return null;
		}

		void SetVariableValue(MapObject mapObject, string variableName, string variableValue)
		{
			if (mapObject == null)
				return;

			// Each known flag name is tested on its own, and unknown names are ignored. TryParse
			// writes false when the text is not a bool, so a value such as "yes" clears the flag.
			if (variableName == "IsOpen")
			{				
				bool.TryParse(variableValue, out mapObject.IsOpen);
			}

			if (variableName == "HasSearched")			
				bool.TryParse(variableValue, out mapObject.HasSearched);			

			if (variableName == "IsHidden")			
				bool.TryParse(variableValue, out mapObject.IsHidden);						

			if (variableName == "IsBroken")			
				bool.TryParse(variableValue, out mapObject.IsBroken);						

			if (variableName == "IsDead")			
				bool.TryParse(variableValue, out mapObject.IsDead);						

			if (variableName == "IsDisarmed")			
				bool.TryParse(variableValue, out mapObject.IsDisarmed);						

			if (variableName == "IsMonsterAwake")			
				bool.TryParse(variableValue, out mapObject.IsMonsterAwake);

			if (variableName == "HasTriggered")			
				bool.TryParse(variableValue, out mapObject.HasTriggered);
		}

		/// <summary>
		/// Starts a fresh dialogue: the session enters the Dialogue state with an empty speech list
		/// and index 0. Speech functions that follow append lines to that list, so BeginDialogue
		/// must come first.
		/// </summary>
		void BeginDialogue()
		{						
			AppData.Session.State = InGameStateId.Dialogue;			
			AppData.Session.Data.DialogueSpeeches.Clear();
			AppData.Session.Data.DialogueSpeechIndex = 0;
			AppData.Session.Data.SpeechStarted = false;
			AppData.Session.Data.Script = this;
		}

		void Speech(string speakerName, string text)
		{
			AppData.Session.Data.DialogueSpeeches.Add(new SpeechTextData() { MapObjectName = speakerName, Text = text });
		}

		string GetName(MapObject mapObject)
		{
			if (mapObject == null)
				return null;

			return mapObject.Name;
		}

		GameObject FindByName(string name)
		{
			// A null or empty name, or no map area, gives null without searching. Otherwise the
			// search runs over the whole map that the area belongs to.
			if (name == null || name == string.Empty || MapAreaRef == null)
				return null;

			return AppHelpers.FindGlobalMapObjectWithName(MapAreaRef.MapRef, name);			
		}

		void StartCutscene()
		{
			AppData.Session.IsPlayingCutscene = true;
		}

		void EndCutscene()
		{
			AppData.Session.IsPlayingCutscene = false;
		}

		/// <summary>
		/// Picks one of this function's Variable children uniformly at random and returns its raw
		/// Value string, without parsing it. For example, with three variables a draw of 1 returns
		/// the second. With no variables, Next(0, 0) gives 0, nothing matches and null is returned.
		/// </summary>
		object SelectRandomVariableValue(XmlData functionXml)
		{
			int count = 0;
			for (int i = 0; i < functionXml.Children.Count; i++)
			{
				if (functionXml.Children[i].Type == "Variable")
				{
					count++;
				}
			}

			int entry = AppData.Session.Random.Next(0, count);
			count = 0;
			for (int i = 0; i < functionXml.Children.Count; i++)
			{
				if (functionXml.Children[i].Type == "Variable")
				{
					if (entry == count)
					{
						return functionXml.Children[i].GetValue("Value");
					}
					count++;
				}
			}

			return null;
		}

		void EndGame()
		{
			AppData.Session.Data.GameEnded = true;
		}

		void RandomEntry(int entryChance, XmlData functionXml)
		{
			// entryChance is a percentage. The roll is 1 to 100, so a chance of 30 succeeds on 30
			// outcomes, 0 never succeeds and 100 always does.
			int roll = AppData.Session.Random.Next(1, 101);
			if (roll <= entryChance)
			{
				for (int i = 0; i < functionXml.Children.Count; i++)
				{
					if (functionXml.Children[i].Type == "Function")
					{
						// Children run through ScriptFunction directly, not through
						// RecursiveFunctionCall. So Function nodes nested deeper inside these
						// children are not walked.
						ScriptFunction(functionXml.Children[i]);
					}
				}
			}
		}

		void LuckyStarReward()
		{
			// Each star adds 400 to the score. Only the third star, matched exactly, also adds
			// 1000 score and 200 party gold and plays a sound.
			AppData.Session.Score += 400;
			AppData.Session.LuckyStarsFound++;

			System.Windows.App.Singleton.MainPage.GameControl.StarRewardScaleAnimator.Reset();

			if (AppData.Session.LuckyStarsFound == 3)
			{
				AppData.Session.Score += 1000;
				AppAudio.PlaySfx("3stars1");
				AppData.Session.PartyGold += 200;
			}

			for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
			{
				AppData.Session.HeroRefs[i].HappyTimer = 1.2f;
			}
		}

		void RetaliationBlade(MapObject character)
		{
			if (character == null) return;
			character.RetaliationBlade = true;
		}

		void HeroismPotion(MapObject character)
		{
			if (character == null) return;
			character.ActionsRemaining += 1;
		}

		public static void DetectTraps(MapObject hero)
		{
			bool detected = false;
			// Scans a 15 by 15 square centred on the hero. For example, a hero at (10,10) checks x
			// and y from 3 to 17. Cells outside the area or not yet discovered are skipped.
			int range = 7;
			for (int y = -range; y <= range; y++)
			{
				for (int x = -range; x <= range; x++)
				{
					GridCell targetPosition = new GridCell(hero.Position.X + x, hero.Position.Y + y);
					int index = AppHelpers.GetSingleMapRelativeIndex(targetPosition, hero.MapAreaRef);
					if (index < 0 || index >= hero.MapAreaRef.Tiles.Length)
						continue;

					if (hero.MapAreaRef.TilesDiscovered[index] == false)
						continue;

					List<MapObject> list = hero.MapAreaRef.Tiles[index];
					if (list == null || list.Count == 0)
						continue;

					for (int i = 0; i < list.Count; i++)
					{
						if (list[i].Type == MapObjectType.Trap)
						{
							// Only traps that are still hidden, not disarmed and in line of sight
							// from the hero are revealed.
							if (list[i].IsHidden == false)
								continue;

							if (list[i].IsDisarmed == true)
								continue;

							if (AppSupportFunctions.HasLineofSight(hero.Position, targetPosition, hero.MapAreaRef) == false)
								continue;
							
							list[i].IsHidden = false;

							System.Windows.App.Singleton.MainPage.GameControl.MapControl.SignalAlpha(list[i]);

							detected = true;
						}
					}
				}
			}

			if (detected)
			{				
				// One remark and one sound are played per call, however many traps were revealed.
				int rnd = AppData.Session.Random.Next(0, 3);
				if (rnd == 0) CharacterTalk(hero, "A trap has been found!");
				else if (rnd == 1) CharacterTalk(hero, "Carefull, there is a trap ahead!");
				else if (rnd == 2) CharacterTalk(hero, "Another trap on our path!");

				AppAudio.PlaySfx(SoundId.TrapDetected);
			}
		}

		void RaiseTrigger(MapObject tile)
		{
			if (tile == null)
				return;

			// The tile's own script is reset with this Activator and the Activator's area, and the
			// tile's position becomes target slot 0 before OnTrigger is raised. The Activator must
			// be set.
			ScriptComponent script = tile.GetComponent<ScriptComponent>();
			if (script != null)
			{
				script.ClearValues(Activator, Activator.MapAreaRef);
				script.TargetLocations.Add(tile.Position);
				script.RaiseEvent(AdvancedScriptEventId.OnTrigger);
			}
		}

		void Disarm(MapObject tile)
		{
			if (tile == null)
				return;

			tile.IsDisarmed = true;
		}

		void AlterPosition(MapObject character, MapObject newTile)
		{
			if (character == null) return;
			if (newTile == null) return;			

			// Moves the character in grid terms, then matches its drawn position to the new cell,
			// then recomputes hero visibility for the character's area.
			AppSupportFunctions.AlterPosition(character, newTile.Position);
			character.SetVisualPositionFromGridPosition();
			AppFunctionsManager.ComputeHeroVisibility(character.MapAreaRef);
		}		

		/// <summary>
		/// Returns the raw base fields only, with no temporary effects applied. Attributes not
		/// listed, such as SaveVsTraps, read as 0.
		/// </summary>
		int ReadBaseAttribute(AttributeId attributeId, MapObject character)
		{
			if (character == null) return 0;
			if (attributeId == AttributeId.Attack) return character.Attack;
			else if (attributeId == AttributeId.Defense) return character.Defense;
			else if (attributeId == AttributeId.Life) return character.Life;
			else if (attributeId == AttributeId.Mind) return character.Mind;
			else if (attributeId == AttributeId.SaveVsDeath) return character.SaveVsDeath;
			else if (attributeId == AttributeId.Movement) return character.Movement;
			return 0;
		}

		void GainGold(int amount, MapObject character)
		{
			if (character == null) return;
			AppData.Session.PartyGold += amount;

			// The sign is shown explicitly. 5 prints "+5 gold", -5 prints "-5 gold" and 0 prints
			// "0 gold".
			if(amount >0)
				PrintText("+"+amount.ToString()+" gold");
			else
				PrintText(amount.ToString() + " gold");
		}

		void AlterTemporaryAttribute(int amount, AttributeId attributeId, MapObject character,int length, TemporaryStatEffectUsageId usageId)
		{
			if (character == null) return;
			TemporaryStatEffectData effect = new TemporaryStatEffectData();
			effect.Amount = amount;
			effect.AttributeId = attributeId;
			effect.ScriptOwner = Owner;
			// The effect lasts for length uses and is tagged with this script's owner.
			effect.UsesRemaining = length;
			effect.UsageId = usageId;
			character.TemporaryStatEffects.Add(effect);							
		}

		public static void CharacterTalk(MapObject character, string text)
		{
			CharacterParallelTalkUpdater talkUpdater = character.TalkUpdater;
			// The updater is registered only when it is not already running, so repeated talk
			// replaces the text and timer without adding a second update.
			if (talkUpdater.IsUpdating == false)
				AppFunctionsManager.AddComponentUpdate(talkUpdater);

			talkUpdater.IsUpdating = true;
			talkUpdater.Character = character;
			talkUpdater.Text = text;
			// Display time grows with the text. For example, 20 characters give 1.0 + 20 * 0.05 =
			// 2.0.
			talkUpdater.Timer = 1.0f + text.Length * 0.05f;
		}

		public static void CharacterTalkLongSpeech(MapObject character, string text)
		{
			CharacterParallelTalkUpdater talkUpdater = character.TalkUpdater;
			if (talkUpdater.IsUpdating == false)
				AppFunctionsManager.AddComponentUpdate(talkUpdater);

			talkUpdater.IsUpdating = true;
			talkUpdater.Character = character;
			talkUpdater.Text = text;
			// Long speech stays up longer. For example, 20 characters give 4.0 + 20 * 0.07 = 5.4.
			talkUpdater.Timer = 4.0f + text.Length * 0.07f;
		}

		public static void Damage(int amount, DamageType damageType, MapObject attacker, MapObject defender, bool allowDefenseRoll)
		{
			if (defender == null) return;
			if (defender.IsDead) return;

			// Damage is worked out by ReceiveDamage, which may include a defense roll. Dead or
			// missing defenders are skipped before this point.
			int damage = AppSupportFunctions.ReceiveDamage(attacker, defender, amount, damageType, allowDefenseRoll);
			if(damage>0)
			{
				// The extra text and hurt timer appear only when damage landed while
				// DeathCheatTimer is running. The text shows the requested amount, not the damage
				// returned.
				if (defender.DeathCheatTimer > 0.0f)
				{					
					System.Windows.App.Singleton.MainPage.GameControl.MapControl.PlayNewTextEffect(String.Format("-{0} health!", amount), defender.Position);
					defender.HurtTimer = 0.75f;
				}
			}
		}

		void AlterHealth(int amount, MapObject character)
		{
			if (character == null) return;
			character.Health += amount;
			// Health is capped at the effective Life attribute. For example, health 3 with max 5
			// and amount +4 ends at 5.
			int maxHealth = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);
			if (character.Health > maxHealth)
				character.Health = maxHealth;

			// Only negative health kills. From 3, an amount of -3 leaves 0 and the character
			// lives, while -4 leaves -1 and it dies.
			if (character.Health < 0)
			{
				AppSupportFunctions.KillCharacter(character, null);				
			}
		}		

		/// <summary>
		/// Changes the permanent base field. Count, the default when no attributeId variable is
		/// given, changes nothing.
		/// </summary>
		void AlterAttribute(int amount, AttributeId attributeId, MapObject character)
		{
			if (character == null) return;
			if (attributeId == AttributeId.Count) return;
			if (attributeId == AttributeId.Attack) character.Attack += amount;
			else if (attributeId == AttributeId.Defense) character.Defense += amount;
			else if (attributeId == AttributeId.Life) character.Life += amount;
			else if (attributeId == AttributeId.SaveVsTraps) character.SaveVsTraps += amount;
			else if (attributeId == AttributeId.Mind) character.Mind += amount;
			else if (attributeId == AttributeId.Movement) character.Movement += amount;
			else if (attributeId == AttributeId.SaveVsDeath) character.SaveVsDeath += amount;
		}


		/// <summary>
		/// Returns the effective value from GetAttributeValueFromMapObject, unlike
		/// ReadBaseAttribute, which reads the raw field.
		/// </summary>
		int SelectFromAttribute(AttributeId attributeId, MapObject character)
		{
			if (character == null) return 0;
			if (attributeId == AttributeId.Count) return 0;

			return AppSupportFunctions.GetAttributeValueFromMapObject(attributeId, character);
		}

		MapObject SelectFromTargetGroupAlignmentSlot(TargetGroupId[] groupId, TargetAlignmentId[] alignmentId, int slot)
		{
			if (groupId == null) return null;
			if (alignmentId == null) return null;
			// A slot at or past the number of stored locations gives null instead of indexing out
			// of range.
			if (TargetLocations.Count <= slot) return null;
			MapObject target;
			// Validation runs from the Activator's point of view against both the alignment and
			// the group filters.
			AppSupportFunctions.GetValidTargetFromTile(Activator, TargetLocations[slot], MapAreaRef, alignmentId, groupId, out target);
			return target;
		}

		MapObject SelectFromTargetGroupSlot(TargetGroupId[] targetGroup, int slot)
		{
			if (targetGroup == null) return null;
			if (TargetLocations.Count <= slot) return null;
			MapObject target;
			AppSupportFunctions.GetValidTargetFromTile(Activator, TargetLocations[slot], MapAreaRef, null, targetGroup, out target);
			return target;
		}

		GridCell SelectFromTargetLocationSlot(int slot)
		{			
			// A missing slot gives cell (0, 0) rather than null, because GridCell is returned by
			// value.
			if (TargetLocations.Count <= slot) return new GridCell(0, 0);
			return TargetLocations[slot];
		}

		int Mulitply(int firstNumber, int secondNumber)
		{
			return firstNumber * secondNumber;
		}

		int Add(int firstNumber, int secondNumber)
		{
			return firstNumber + secondNumber;
		}

		int Subtract(int firstNumber, int secondNumber)
		{
			return firstNumber - secondNumber;
		}

		int Divide(int firstNumber, int secondNumber)
		{
			// Integer division truncates toward zero. For example, 7 / 2 gives 3 and -7 / 2 gives
			// -3.
			return firstNumber / secondNumber;
		}

		public void LaunchBounceProjectile(MapObject attacker, MapObject defender,int maxBounces,bool allowDiagonals)
		{
			if (attacker == null)
				return;

			if (defender == null)
				return;

			// Switches the session to the Projectiles state with this single defender and no extra
			// attack skulls, marked as a non-default attack.
			AppData.Session.State = InGameStateId.Projectiles;
			AppData.Session.Data.Defenders.Clear();
			AppData.Session.Data.Attacker = attacker;
			AppData.Session.Data.Script = this;
			AppData.Session.Data.IsDefaultAttack = false;
			AppData.Session.Data.AttackSkullsExtra = 0;

			AppData.Session.Data.Defenders.Add(defender);
			Projectile projectile = AppSupportFunctions.LaunchProjectile(attacker.Position, defender.Position, attacker, defender, MapAreaRef, maxBounces, "../Content/Effects/spellBolt.png");
			// The bounce list starts with the first defender and the bounce count starts at 0.
			projectile.Bounces = 0;
			projectile.AllowDiagonalBounce = allowDiagonals;
			projectile.BouncedTargets = new List<MapObject>();
			projectile.BouncedTargets.Add(defender);
		}

		public void LaunchImpactProjectile(MapObject attacker, MapObject defender)
		{
			if (attacker == null)
				return;

			if (defender == null)
				return;

			AppData.Session.State = InGameStateId.Projectiles;
			AppData.Session.Data.Defenders.Clear();
			AppData.Session.Data.Attacker = attacker;
			AppData.Session.Data.Script = this;
			AppData.Session.Data.IsDefaultAttack = false;
			AppData.Session.Data.Defenders.Add(defender);
			AppData.Session.Data.AttackSkullsExtra = 0;

			// The same launch with 0 bounces.
			AppSupportFunctions.LaunchProjectile(attacker.Position, defender.Position, attacker, defender, MapAreaRef, 0, "../Content/Effects/spellBolt.png");
		}

		public void LaunchProjectile(DamageType damageType, int damageAmount, MapObject attacker, MapObject defender)
		{
			if (attacker == null)
				return;

			if (defender == null)
				return;

			// Records the damage type, attacker and defender and switches to the Projectiles
			// state. No projectile object is created here.
			AppData.Session.Data.Defenders.Clear();
			AppData.Session.State = InGameStateId.Projectiles;
			AppData.Session.Data.AttackDamageType = damageType;
			AppData.Session.Data.Attacker = attacker;			
			AppData.Session.Data.Defenders.Add(defender);						
			AppData.Session.Data.Script = this;
		}

		public GridCell SelfPosition()
		{
			// The Owner must be a map object or this cast throws.
			return ((MapObject)Owner).Position;
		}

		public void Attack(MapObject attacker, MapObject defender)
		{
			if (attacker == null || defender == null) return;
			AppSupportFunctions.LaunchAttackOnTile(attacker, defender);
		}		

		public void PickAttackTarget(MapObject defender)
		{
			if (defender == null) return;			
			// Defenders are appended, not cleared, so several picks build up a list.
			// SelectFromDefender returns the first of them.
			AppData.Session.Data.Defenders.Add(defender);
		}

		public int DiceRoll(int winSides, int sides, int count)
		{
			// The session method takes its arguments in the order count, winSides, sides.
			return AppData.Session.RollDice(count, winSides, sides);
		}

		public int SingleRoll(int sides)
		{
			return AppData.Session.Random.Next(1, sides + 1);
		}

		public int RandomValue(int min, int max)
		{
			// The max is inclusive. For example, min 1 and max 6 yield 1 to 6.
			return AppData.Session.Random.Next(min, max + 1);
		}

		public void DropCoins(int gold, GridCell position)
		{
			GridCell finalgoldPosition = position;
			// Coins are dropped on a free tile near the position. When no free tile is found,
			// nothing is dropped.
			if (AppSupportFunctions.FindEmptyTileAroundPosition(position, MapAreaRef, ref finalgoldPosition))
			{
				MapObject coins = new MapObject();
				coins.Type = MapObjectType.Pickup;
				coins.Description = "You can use gold in the village to buy new items and potions.";
				coins.Image = "../Content/Images/goldCoins.png";
				coins.Gold = gold;
				coins.Id = "GoldCoins";
				coins.Layer = MapLayerId.LootGold;
				coins.DisplayName = gold.ToString() + " gold";
				// Next(0, 5) yields 0 to 4, giving an angle of 0, 90, 180, 270 or 360.
				coins.RenderAngle = AppData.Session.Random.Next(0, 5) * 90;
				coins.Position = finalgoldPosition;
				coins.MapAreaRef = MapAreaRef;
				coins.SetVisualPositionFromGridPosition();								
				// The coins are added to the area's object list, to the tile list at their cell
				// and to the map control, so they exist both in game data and on screen.
				MapAreaRef.MapObjects.Add(coins);
				MapAreaRef.Tiles[AppHelpers.GetSingleMapRelativeIndex(coins)].Add(coins);				
				System.Windows.App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(coins);
			}
		}

		public void LearnPower(string powerId, MapObject character)
		{
			ItemHolder holder = AppSupportFunctions.CreateHolderPower(powerId, character);
		}		

		public void DropItem(string powerId, GridCell position)
		{
			GridCell finalPosition = position;
			// Like DropCoins, the object is created only when a free nearby tile exists. It then
			// gets its script component and is shown.
			if (AppSupportFunctions.FindEmptyTileAroundPosition(position, MapAreaRef, ref finalPosition))
			{
				MapObject powerObj = AppSupportFunctions.CreateMapObjectFromTemplate(powerId, MapAreaRef, finalPosition);
				AppSupportFunctions.CreateScriptRefComponent(powerObj, powerObj.MapAreaRef.MapRef);
				System.Windows.App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(powerObj);
			}
		}

		public void SpawnCharacter(string characterId, GridCell position)
		{
			GridCell finalgoldPosition = position;

			// Placed at the exact position with no free-tile search. The spawned character is
			// ready to act at once, with full moves, one action, full health and awake.
			MapObject character = AppSupportFunctions.CreateMapObjectFromTemplate(characterId, MapAreaRef, position);
			AppSupportFunctions.CreateScriptRefComponent(character, character.MapAreaRef.MapRef);
			character.MovesRemaining = character.Movement;
			character.ActionsRemaining = 1;
			character.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);
			character.IsMonsterAwake = true;
			System.Windows.App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(character);			
		}

		public void SpawnObjectOnTile(string name, MapObject tile)
		{
			if (tile == null) return;
			// Same setup as SpawnCharacter, placed on the given tile's cell. A null tile spawns
			// nothing.
			MapObject character = AppSupportFunctions.CreateMapObjectFromTemplate(name, MapAreaRef, tile.Position);
			AppSupportFunctions.CreateScriptRefComponent(character, character.MapAreaRef.MapRef);
			character.MovesRemaining = character.Movement;
			character.ActionsRemaining = 1;
			character.Health = AppSupportFunctions.GetAttributeValueFromMapObject(AttributeId.Life, character);
			character.IsMonsterAwake = true;
			System.Windows.App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(character);
		}

		public void DropPower(string powerId, GridCell position)
		{
			GridCell finalgoldPosition = position;
			if (AppSupportFunctions.FindEmptyTileAroundPosition(position, MapAreaRef, ref finalgoldPosition))
			{
				MapObject powerObj = AppSupportFunctions.CreateMapObjectFromTemplate(powerId, MapAreaRef, finalgoldPosition);
				AppSupportFunctions.CreateScriptRefComponent(powerObj, powerObj.MapAreaRef.MapRef);
				System.Windows.App.Singleton.MainPage.GameControl.MapControl.OnCreateMapObject(powerObj);
			}
		}

		void Activate(MapObject mapObject)
		{
			if (mapObject == null) return;			
			// Switches the session to a turn change and names the object that takes the next turn.
			AppData.Session.State = InGameStateId.ChangeCharacterTurn;
			AppData.Session.Data.NextCharacterTurn = mapObject;
		}

		bool IsMapobjectEnemyWithTeam(MapObject mapObject,string newTeam)
		{
			if (mapObject == null) return false;
			// A null object counts as not an enemy. The result is returned boxed as a script
			// value.
			return AppSupportFunctions.AreEnemies(mapObject.Team, newTeam);
		}

		void JoinTeam(MapObject mapObject,string newTeam)
		{
			if (mapObject == null) return;

			int heroesBefore = AppData.Session.HeroRefs.Count;

			// A member of "HeroesA" is first taken out of the hero list.
			if (mapObject.Team == "HeroesA")
			{
				AppData.Session.HeroRefs.Remove(mapObject);
			}

			mapObject.Team = newTeam;
			// The object rejoins the hero list only when some remaining hero shares its new team,
			// and then visibility is recomputed. For example, a hero who joins a monster team is
			// left out of the list. When the hero list is empty, nobody is ever added.
			for (int i = 0; i < AppData.Session.HeroRefs.Count; i++)
			{
				if (mapObject.Team == AppData.Session.HeroRefs[i].Team)
				{
					AppData.Session.HeroRefs.Add(mapObject);
					AppFunctionsManager.ComputeHeroVisibility(mapObject.MapAreaRef);
					return;
				}
			}			
		}
		
		void GainItem(MapObject mapObject, string itemId)
		{
			if (mapObject == null)
			{
			}
		}
		void GainPower(MapObject mapObject, string powerId)
		{
			if (mapObject == null)
			{
			}
		}
		void AlterGold(MapObject mapObject, int gold)
		{
			if (mapObject == null)
				return;

			// Adds to the shared party gold. The object is only checked for null.
			AppData.Session.PartyGold += gold;
		}

		void AlterAttribute(MapObject mapObject, AttributeId attributeId, int amount)
		{
		}
		void EndTurn(MapObject character)
		{
			if (character == null)
				return;

			// Spends an action point, then marks the character's move as made.
			AppSupportFunctions.ReduceActionPoint(character);			
			AppSupportFunctions.CharacterHasMadeHisMove(character);			
		}		
	}	
	#endregion
}
