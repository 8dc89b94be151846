namespace System.Windows
{
	public class App : Application
	{
		public DarkQuestSilverlight.MainPage MainPage = new DarkQuestSilverlight.MainPage();

        /// <summary>
        /// Incremented each frame with the total seconds elapsed since the start of the application.
        /// </summary>
        public float mTotalSecondsElapsed = 0;

		/// <summary>
		/// Must be assigned before any code that reaches App.Singleton.MainPage runs.
		/// </summary>
		public static App Singleton;
	}
}
