/*
 * Holds one command: its id, variables, result, timing values, type, and a follow-up command
 * stored in OnCommandCompletedExecute.
 */
using System;

namespace DarkQuestSilverlight
{
	public class GameCommand
	{
		public GameCommandId Id;
		public Variables Variables;
		public GameCommand OnCommandCompletedExecute;
		public FunctionResultId Result;
		public float IntervalTimeSeconds;
		public float TimeLastStarted;
		public CommandType Type;

		public GameCommand()
		{

		}

		public GameCommand(GameCommandId id)
		{
			this.Id = id;
		}
	}
}
