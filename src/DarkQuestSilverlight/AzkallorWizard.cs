/*
 * Tracks Azkallor's anger, skills, chosen monsters and heroes, intervention table, gold and turn
 * changes, and two lines of speech. Speech sets the main text and stamps the time. IsSpeechOver
 * reports it finished five seconds later. ParallelSpeech sets a second text without touching that
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DarkQuestSilverlight
{
	public class AzkallorWizard
	{
		public AzkallorInterventionId InterventionId;
		public int Anger;
		public List<SpecialPowerComponent> Skills = new List<SpecialPowerComponent>();
		public List<MapObject> FavoriteMonsters = new List<MapObject>();
		public List<MapObject> InterventionHeroes = new List<MapObject>();
		public List<AzkallorInterventionId> IntervetionTable = new List<AzkallorInterventionId>();
		public int GoldChange;
		public int TurnChange;
		public string CustomSkullRollText;
		private string mText;
		public DateTime TimeSpeechStarted;
		public int LastTurnIntervened;
		public int TimesIntervened;
		private string mParallelText;

		public string Text
		{
			get
			{
				return mText;
			}
		}

		public string ParallelText
		{
			get
			{
				return mParallelText;
			}
		}

		/// <summary>
		/// Measured with DateTime.Now rather than game time; before any Speech call,
		/// TimeSpeechStarted is DateTime.MinValue and this returns true.
		/// </summary>
		public bool IsSpeechOver()
		{
			if ((DateTime.Now - TimeSpeechStarted).TotalSeconds >= 5)
			{
				return true;
			}
			return false;
		}

		public void SpeakToAzkallor(string text)
		{
			// check for curses words and if found, be harsh
			string responseThreat = string.Empty;
			if (text.Contains("fuck you"))
			{
				if (AppHelpers.Random.Next(0, 4) == 0)
				{
					responseThreat = "Fuck you too";
				}
				else
				{
					responseThreat = "I heard that and i most displeased";
				}
			}
		}

		public void ParallelSpeech(string text)
		{
			mParallelText = text;
		}

		public void Speech(string text)
		{
			TimeSpeechStarted = DateTime.Now;
			mText = text;
		}
	}
}
