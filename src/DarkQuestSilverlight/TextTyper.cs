/*
 * Reveals a string one character per step as a typewriter effect, then waits a reading delay
 * before reporting completion. Start resets all buffers and sets the speed, scale and delay.
 * Update must be called each frame with the frame time and a running clock. TextTyped returns what
 * has been revealed so far.
 */
namespace DarkQuestSilverlight
{
	public class TextTyper
	{
		private string TextTypedSoFar;
		private string CurrentLine;
		private string CurrentWord;
		private float mWaitToReadTimer;
		private bool mWaitToReadStarted;
		public string TextToType;
		public float LastTimeTyped;
		public int CharacterIndex;
		public bool IsCompleted;
		public float Speed;
		public float Scale;
		public float TimeFinished;

		public string TextTyped
		{
			get
			{
				return TextTypedSoFar + CurrentLine + CurrentWord;
			}
		}

		public void Start(string text, float speed, float scale, bool useDelay)
		{
			TextTypedSoFar = string.Empty;
			CurrentLine = string.Empty;
			CurrentWord = string.Empty;
			TextToType = text;
			CharacterIndex = 0;
			IsCompleted = false;
			LastTimeTyped = 0;
			Speed = speed;
			Scale = scale;
			mWaitToReadStarted = false;
			// The delay grows with length: 50 characters wait 1 + 50 × 0.02 = 2 seconds after the
			// last one appears. Without the delay, completion comes on the next Update.
			if (useDelay)
				mWaitToReadTimer = 1 + text.Length * 0.02f;
			else
				mWaitToReadTimer = 0;
		}

		public void Start(string text, float speed)
		{
			Start(text, speed, 1.0f, true);
		}

		public void Start(string text)
		{
			Start(text, 0.025f, 1.0f, true);
		}

		public void Start(string text, bool useDelay)
		{
			Start(text, 0.025f, 1.0f, useDelay);
		}

		public void Update(float elapsedTime, float elapsedTimeStart)
		{
			if (mWaitToReadStarted)
			{
				mWaitToReadTimer -= elapsedTime;
				if (mWaitToReadTimer <= 0)
				{
					IsCompleted = true;
				}
				return;
			}
			
			if (!IsCompleted && TextToType != null)
			{
				// At most one character is added per Update, so a long frame never types several
				// at once; Speed is the minimum number of seconds between characters, 0.025 by
				// default.
				float timeDelta = (float)elapsedTimeStart - LastTimeTyped;
				if (timeDelta >= Speed)
				{
					if (CharacterIndex < TextToType.Length)
						CurrentWord += TextToType[CharacterIndex];
					// A space or newline reaching CurrentWord was already appended to CurrentLine
					// when the previous word was flushed, so it is discarded here rather than
					// shown twice. A newline at index 0 is kept.
					if (CurrentWord == " " || (CurrentWord == "\n" && CharacterIndex > 0))
						CurrentWord = "";
					CharacterIndex++;
					bool addWord = false;
					if (CharacterIndex < TextToType.Length)
					{
						if (TextToType[CharacterIndex] == ' ' || TextToType[CharacterIndex] == '\n')
						{
							addWord = true;
						}
					}
					else
					{
						// Past the last character, the final word is flushed and the reading delay
						// begins.
						mWaitToReadStarted = true;
						addWord = true;
						TimeFinished = elapsedTimeStart;
					}
					
					if (addWord)
					{
						CurrentLine += CurrentWord;
						CurrentWord = string.Empty;
						if (CharacterIndex < TextToType.Length)
						{
							CurrentLine += TextToType[CharacterIndex];
						}
						string remainingText = "";
						for (int index=CharacterIndex + 1; index<TextToType.Length; index++)
						{
							remainingText += TextToType[index];
						}
					}
					
					LastTimeTyped = elapsedTimeStart;
				}
			}
		}
	}
}
