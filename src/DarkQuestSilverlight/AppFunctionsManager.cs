using System.Collections.Generic;

namespace DarkQuestSilverlight
{
	/// <summary>
	/// The one way into AppFunctions: each call packs its arguments into the Variables slots the
	/// matching AppFunctions method reads and runs it as a GameCommand, at once or, given a delay,
	/// as a countdown. Update drives the game state, the network script and the component updaters
	/// once per frame.
	/// </summary>
	public static class AppFunctionsManager
	{
		/// <summary>
		/// Total elapsed time passed to the last Update, in seconds.
		/// </summary>
		public static float Time;

		// AppFunctions keeps the game state's last state and its start time between frames, so a
		// single instance serves every call.
		private static AppFunctions Functions = new AppFunctions();
		/// <summary>
		/// Each updater appears at most once, because AddComponentUpdate checks first. Updaters run
		/// in the order they were registered.
		/// </summary>
		private static List<IComponentUpdate> ComponentUpdates = new List<IComponentUpdate>();
		private static List<IComponentUpdate> ComponentUpdatesRunning = new List<IComponentUpdate>();
		/// <summary>
		/// CountdownsDue is cleared and refilled every frame rather than allocated anew.
		/// </summary>
		private static List<GameCommand> Countdowns = new List<GameCommand>();
		private static List<GameCommand> CountdownsDue = new List<GameCommand>();

		public static void Update(float elapsed, float elapsedStart)
		{
			// Time is set before countdowns are checked. A command started at 10.0 with a 0.5
			// delay runs on the first Update where elapsedStart is at least 10.5.
			Time = elapsedStart;

			// The network script updates before any countdown runs or the game state advances.
			AppData.NetworkScript.Update(elapsed, elapsedStart);

			// Commands whose countdown has ended run now; they may queue new ones while running.
			CountdownsDue.Clear();
			// Walking backwards keeps the lower indices valid across RemoveAt. Insert(0) then
			// restores the queue order, so due commands run in the order they were queued.
			for (int i = Countdowns.Count - 1; i >= 0; --i)
			{
				if (Time - Countdowns[i].TimeLastStarted >= Countdowns[i].IntervalTimeSeconds)
				{
					CountdownsDue.Insert(0, Countdowns[i]);
					Countdowns.RemoveAt(i);
				}
			}
			// A command queued from here with a delay above 0 starts at the current Time and goes
			// to Countdowns. It therefore runs on a later Update at the earliest.
			for (int i = 0; i < CountdownsDue.Count; ++i)
				Execute(CountdownsDue[i]);

			// The game state advances after the due commands have run, so it sees their effects in
			// the same frame.
			Functions.UpdateGameState(elapsed, elapsedStart);

			// Updaters add and remove themselves (and others) while updating, so a copy is walked
			// and one removed meanwhile is skipped.
			ComponentUpdatesRunning.Clear();
			ComponentUpdatesRunning.AddRange(ComponentUpdates);
			for (int i = 0; i < ComponentUpdatesRunning.Count; ++i)
			{
				// An updater added during this loop is not in the copy, so it first runs on the
				// next Update.
				if (ComponentUpdates.Contains(ComponentUpdatesRunning[i]))
					ComponentUpdatesRunning[i].Update(elapsed, elapsedStart);
			}
		}

		public static void AddComponentUpdate(IComponentUpdate component)
		{
			// Registering the same updater twice is ignored.
			if (!ComponentUpdates.Contains(component))
				ComponentUpdates.Add(component);
		}

		public static void RemoveComponentUpdate(IComponentUpdate component)
		{
			// Removing an updater that is not registered does nothing.
			ComponentUpdates.Remove(component);
		}

		public static void LoadMainMenu()
		{
			Run(GameCommandId.LoadMainMenu, Variables.Create());
		}

		public static void LoadEditor()
		{
			Run(GameCommandId.LoadEditor, Variables.Create());
		}

		public static void LoadExpansionPackGame()
		{
			Run(GameCommandId.LoadExpansionPackGame, Variables.Create());
		}

		public static void LoadCutscene(CutsceneId cutscene)
		{
			Variables variables = Variables.Create();
			// The cast keeps only the low byte of the cutscene value.
			variables.Byte1 = (byte)cutscene;
			Run(GameCommandId.LoadCutscene, variables);
		}

		/// <summary>
		/// AppFunctions.LoadGame reads only replay (Bool2); it takes everything else from
		/// AppData.Checkpoint, and its one caller passes null, null, null, false.
		/// </summary>
		public static void LoadGame(object object1, object object2, object object3, bool bool1, bool replay)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = object1;
			variables.ObjectSlot2 = object2;
			variables.ObjectSlot3 = object3;
			variables.Bool1 = bool1;
			variables.Bool2 = replay;
			Run(GameCommandId.LoadGame, variables);
		}

		public static void LoadXmlGame(GameSessionModeId mode)
		{
			Variables variables = Variables.Create();
			variables.SessionId = mode;
			Run(GameCommandId.LoadXmlGame, variables);
		}

		public static void LeaveTavernAndStartAdventure()
		{
			Run(GameCommandId.LeaveTavernAndStartAdventure, Variables.Create());
		}

		public static void PerformActionOnTile(MapObject character, GridCell position, byte playerIndex)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = character;
			variables.GridCellSlot1 = position;
			variables.Byte1 = playerIndex;
			Run(GameCommandId.PerformActionOnTile, variables);
		}

		public static void CastSpell(MapObject character, SpecialPowerComponent power, ItemHolder holder, GridCell[] targets)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = character;
			variables.ObjectSlot2 = power;
			variables.ObjectSlot3 = targets;
			// The targets go into slot 3 and the holder into slot 4, unlike the parameter order.
			// For instant powers the targets are null.
			variables.ObjectSlot4 = holder;
			Run(GameCommandId.CastSpell, variables);
		}

		public static void EndofTurn(float delay)
		{
			// A delay of 0 runs the end of turn at once, inside this call.
			Run(GameCommandId.EndofTurn, Variables.Create(), delay);
		}

		public static void PurchaseItem(MapObject character, GameObject item)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = character;
			variables.ObjectSlot2 = item;
			Run(GameCommandId.PurchaseItem, variables);
		}

		public static void SellItem(MapObject character, ItemHolder holder)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = character;
			variables.ObjectSlot2 = holder;
			Run(GameCommandId.SellItem, variables);
		}

		/// <summary>
		/// outcome is the dice result: 0 lands, 1 lethal, 2 nothing.
		/// </summary>
		public static void DiceRoll(int outcome)
		{
			Variables variables = Variables.Create();
			variables.Int1 = outcome;
			Run(GameCommandId.DiceRoll, variables);
		}

		public static void RollSkull()
		{
			Run(GameCommandId.RollSkull, Variables.Create());
		}

		public static void ContinueDialogue()
		{
			Run(GameCommandId.ContinueDialogue, Variables.Create());
		}

		public static void ComputeHeroVisibility(MapArea area)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = area;
			Run(GameCommandId.ComputeHeroVisibility, variables);
		}

		public static void MoveMonsterInMap(MapObject monster, List<GridCell> path, int waypointIndex, float delay)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = monster;
			variables.ObjectSlot2 = path;
			variables.Int1 = waypointIndex;
			Run(GameCommandId.MoveMonsterInMap, variables, delay);
		}

		public static void DestroyMapObject(MapObject target, float? delay)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = target;
			// A null delay runs the command at once.
			Run(GameCommandId.DestroyMapObject, variables, delay ?? 0.0f);
		}

		public static void StopInteracting(MapObject character)
		{
			Variables variables = Variables.Create();
			variables.ObjectSlot1 = character;
			Run(GameCommandId.StopInteracting, variables);
		}

		public static void PlayerLeftGame(byte playerIndex)
		{
			Variables variables = Variables.Create();
			variables.Byte1 = playerIndex;
			Run(GameCommandId.PlayerLeftGame, variables);
		}

		/// <summary>
		/// Runs the command now, or with a delay above 0 as a countdown started at Time.
		/// </summary>
		private static void Run(GameCommandId id, Variables variables, float delay = 0.0f)
		{
			GameCommand command = new GameCommand(id);
			command.Variables = variables;
			// A delay of 0 or below runs the command inside the caller's call, before Run returns.
			if (delay > 0.0f)
			{
				command.Type = CommandType.CountdownTimer;
				command.IntervalTimeSeconds = delay;
				// The countdown is measured from the Time of the last Update, not from the moment
				// of this call.
				command.TimeLastStarted = Time;
				Countdowns.Add(command);
			}
			else
			{
				Execute(command);
			}
		}

		private static void Execute(GameCommand command)
		{
			Variables input = command.Variables;
			// Each AppFunctions method receives the command's previous Result and writes its new
			// one back through the out parameter.
			FunctionResultId result = command.Result;
			Variables output;
			switch (command.Id)
			{
				case GameCommandId.LoadMainMenu: Functions.LoadMainMenu(input, result, out output, out result); break;
				case GameCommandId.LoadEditor: Functions.LoadEditor(input, result, out output, out result); break;
				case GameCommandId.LoadExpansionPackGame: Functions.LoadExpansionPackGame(input, result, out output, out result); break;
				case GameCommandId.LoadCutscene: Functions.LoadCutscene(input, result, out output, out result); break;
				case GameCommandId.LoadGame: Functions.LoadGame(input, result, out output, out result); break;
				case GameCommandId.LoadXmlGame: Functions.LoadXmlGame(input, result, out output, out result); break;
				case GameCommandId.LeaveTavernAndStartAdventure: Functions.LeaveTavernAndStartAdventure(input, result, out output, out result); break;
				case GameCommandId.PerformActionOnTile: Functions.PerformActionOnTile(input, result, out output, out result); break;
				case GameCommandId.CastSpell: Functions.CastSpell(input, result, out output, out result); break;
				case GameCommandId.EndofTurn: Functions.EndofTurn(input, result, out output, out result); break;
				case GameCommandId.PurchaseItem: Functions.PurchaseItem(input, result, out output, out result); break;
				case GameCommandId.SellItem: Functions.SellItem(input, result, out output, out result); break;
				case GameCommandId.DiceRoll: Functions.DiceRoll(input, result, out output, out result); break;
				case GameCommandId.RollSkull: Functions.RollSkull(input, result, out output, out result); break;
				case GameCommandId.ContinueDialogue: Functions.ContinueDialogue(input, result, out output, out result); break;
				case GameCommandId.ComputeHeroVisibility: Functions.ComputeHeroVisibility(input, result, out output, out result); break;
				case GameCommandId.MoveMonsterInMap: Functions.MoveMonsterInMap(input, result, out output, out result); break;
				case GameCommandId.DestroyMapObject: Functions.DestroyMapObject(input, result, out output, out result); break;
				case GameCommandId.StopInteracting: Functions.StopInteracting(input, result, out output, out result); break;
				case GameCommandId.PlayerLeftGame: Functions.PlayerLeftGame(input, result, out output, out result); break;
				// An unknown id leaves Result unchanged and yields no output.
				default: output = null; break;
			}
			command.Result = result;
			// Both Variables go back to the pool after the command has run, so no command may keep
			// a reference to them.
			Variables.Recycle(input);
			Variables.Recycle(output);
		}
	}
}
