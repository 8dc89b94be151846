/*
 * A text entry addressed by a string id.
 */
namespace DarkQuestSilverlight
{
	public class TextHeader
	{
		public string Id;
		public string Text;
	}
}
