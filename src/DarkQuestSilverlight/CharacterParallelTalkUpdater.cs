/*
 * Shows Text over Character each frame until Timer (one second by default) runs out, then clears
 * the dialogue and unregisters itself. Timer is never reset, so reuse needs a fresh value.
 */
#region Using Statements


#endregion

namespace DarkQuestSilverlight
{
	public class CharacterParallelTalkUpdater : IComponentUpdate
	{
		public float Timer = 1.0f;
		public MapObject Character;
		public string Text;
		public bool IsUpdating;

		public void Update(float elapsedTime, float elapsedTimeStart)
		{
			Timer -= elapsedTime;
			if (Timer <= 0)
			{
				IsUpdating = false;
				AppFunctionsManager.RemoveComponentUpdate(this);
				Character.DialogueText = null;
			}
			else
			{
				Character.DialogueText = Text;
			}
		}
	}
}
