/*
 * Offers a Log method that accepts text and discards it.
 */
using Sce.PlayStation.HighLevel.UI;
using DarkQuestVITA;

namespace UnityEngine
{
    public static class Debug
    {
		public static void Log(string text)
		{
		}
    }
}
