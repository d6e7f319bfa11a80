/*
 * Loads a fixed run of localized terms from an asset into static fields once, then derives
 * per-language subtitle reading speeds from the language names and alphabets held on G.instance.
 * Each field takes the result of the next ReadTerm call, so the order of the assignments decides
 * which term lands in which field. GetSubtitleDuration turns a word count into on-screen seconds
 * from the current subtitle option and text language, and it reads the speed arrays the loader
 * builds, so loading must happen first.
 */
using System;
using UnityEngine;

public static class Localization
{
	/// <summary>
	/// Runs at most once: the flag is set before any term is read, so any later call returns at
	/// once, whatever asset it is given.
	/// </summary>
	public static void LoadLocalizationTerms(Asset asset)
	{
		if (Localization.m_loaded)
		{
			return;
		}
		Localization.m_loaded = true;
		// No argument selects a term, so which term each field gets depends only on its position
		// in this sequence of calls.
		Localization.RUSSIAN = asset.ReadTerm();
		Localization.RUSSIAN_ACCENTED = asset.ReadTerm();
		Localization.SPANISH = asset.ReadTerm();
		Localization.SPANISH_ACCENTED = asset.ReadTerm();
		Localization.FRENCH = asset.ReadTerm();
		Localization.FRENCH_ACCENTED = asset.ReadTerm();
		Localization.GERMAN = asset.ReadTerm();
		Localization.GERMAN_ACCENTED = asset.ReadTerm();
		Localization.LATIN = asset.ReadTerm();
		Localization.LATIN_ACCENTED = asset.ReadTerm();
		Localization.CYRILLIC = asset.ReadTerm();
		Localization.CYRILLIC_ACCENTED = asset.ReadTerm();
		Localization.CJK = asset.ReadTerm();
		Localization.CJK_ACCENTED = asset.ReadTerm();
		Localization.A11Y_OFF = asset.ReadTerm();
		Localization.IS_FLICKER = asset.ReadTerm();
		Localization.IS_NO_CHOICES = asset.ReadTerm();
		Localization.IS_FLICKER_COMPLETE = asset.ReadTerm();
		Localization.HONG_KONG = asset.ReadTerm();
		Localization.CHINA = asset.ReadTerm();
		Localization.TAIWAN = asset.ReadTerm();
		Localization.FRENCH_CANADA = asset.ReadTerm();
		Localization.IS_POPUP = asset.ReadTerm();
		Localization.IS_HUD = asset.ReadTerm();
		Localization.IS_DIALOGUE = asset.ReadTerm();
		Localization.HINDUSTANI = asset.ReadTerm();
		Localization.HINDUSTANI_ACCENTED = asset.ReadTerm();
		Localization.BENGALI = asset.ReadTerm();
		Localization.BENGALI_ACCENTED = asset.ReadTerm();
		Localization.TERM_29 = asset.ReadTerm();
		Localization.TERM_30 = asset.ReadTerm();
		Localization.TERM_31 = asset.ReadTerm();
		Localization.TERM_32 = asset.ReadTerm();
		Localization.TERM_33 = asset.ReadTerm();
		Localization.TERM_34 = asset.ReadTerm();
		Localization.TERM_35 = asset.ReadTerm();
		Localization.TERM_36 = asset.ReadTerm();
		Localization.LANGUAGES = asset.ReadTerm();
		Localization.OPT_SUBTITLE_NONE = asset.ReadTerm();
		Localization.OPT_SUBTITLE_SLOW = asset.ReadTerm();
		Localization.OPT_SUBTITLE_FAST = asset.ReadTerm();
		Localization.OPT_SUBTITLE_MANUAL = asset.ReadTerm();
		Localization.OPT_QUALITY_HIGH = asset.ReadTerm();
		Localization.OPT_QUALITY_LOW = asset.ReadTerm();
		Localization.PHYSIC = asset.ReadTerm();
		Localization.PHYSIC_PRE = asset.ReadTerm();
		// One slot per locale, indexed the same as m_languageNames and m_languageAlphabets.
		Localization.SUBTITLE_SLOW_SECONDS_PER_WORD = new float[G.instance.m_languageNames.Length];
		Localization.SUBTITLE_FAST_SECONDS_PER_WORD = new float[G.instance.m_languageNames.Length];
		// Every locale starts at 0.44 s per word slow and 0.4 s fast. Only French and German among
		// Latin-alphabet names are overridden, along with every Cyrillic or CJK locale, so a Latin
		// locale named Spanish keeps the defaults.
		for (int i = 0; i < G.instance.m_languageNames.Length; i++)
		{
			Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[i] = 0.44f;
			Localization.SUBTITLE_FAST_SECONDS_PER_WORD[i] = 0.4f;
			// Read with the same index as m_languageNames, so the alphabet array needs at least as
			// many entries as there are names.
			switch (G.instance.m_languageAlphabets[i])
			{
			case Localization.ALPHABET.LATIN:
			{
				// The name is lowercased before comparing, so a name stored as French or FRENCH
				// still matches.
				string text = G.instance.m_languageNames[i].ToLower();
				if (text == "french")
				{
					Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[i] = 0.42f;
					Localization.SUBTITLE_FAST_SECONDS_PER_WORD[i] = 0.38f;
				}
				else if (text == "german")
				{
					Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[i] = 0.46f;
					Localization.SUBTITLE_FAST_SECONDS_PER_WORD[i] = 0.42f;
				}
				break;
			}
			case Localization.ALPHABET.CYRILLIC:
				Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[i] = 0.5f;
				Localization.SUBTITLE_FAST_SECONDS_PER_WORD[i] = 0.46f;
				break;
			case Localization.ALPHABET.CJK:
				Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[i] = 0.42f;
				Localization.SUBTITLE_FAST_SECONDS_PER_WORD[i] = 0.38f;
				break;
			}
		}
	}

	/// <summary>
	/// Worked example: SLOW with German selected and 10 words gives 10 × 0.46 = 4.6 s. FAST at the
	/// default speed with 3 words gives 1.2 s, which is raised to the 2 s floor.
	/// </summary>
	public static float GetSubtitleDuration(int wordCount)
	{
		float seconds = 0f;
		SUBTITLE chatSpeedOption = G.instance.m_subtitle;
		switch (chatSpeedOption)
		{
		case SUBTITLE.SLOW:
			// m_textLanguage indexes the arrays built by LoadLocalizationTerms, so it must be a
			// valid language index and the terms must already be loaded.
			seconds = wordCount * Localization.SUBTITLE_SLOW_SECONDS_PER_WORD[G.instance.m_textLanguage];
			break;
		case SUBTITLE.FAST:
			seconds = wordCount * Localization.SUBTITLE_FAST_SECONDS_PER_WORD[G.instance.m_textLanguage];
			break;
		case SUBTITLE.MANUAL:
			seconds = 0f;
			break;
		case SUBTITLE.NONE:
			seconds = 0.5f;
			break;
		}
		// This is a two-second floor for every timed option, so NONE's 0.5 s always ends as 2 s.
		if (chatSpeedOption != SUBTITLE.MANUAL && seconds < 2f)
		{
			seconds = 2f;
		}
		if (chatSpeedOption == SUBTITLE.MANUAL)
		{
			// MANUAL returns -1 instead of a duration; the 0 set in the switch is always replaced
			// here.
			seconds = -1f;
		}
		return seconds;
	}

	public static Localization.ALPHABET[] LOCALES_ALPHABET;

	/// <summary>
	/// Guard that makes LoadLocalizationTerms a one-shot.
	/// </summary>
	private static bool m_loaded = false;

	public static Term RUSSIAN;

	public static Term RUSSIAN_ACCENTED;

	public static Term SPANISH;

	public static Term SPANISH_ACCENTED;

	public static Term FRENCH;

	public static Term FRENCH_ACCENTED;

	public static Term GERMAN;

	public static Term GERMAN_ACCENTED;

	public static Term LATIN;

	public static Term LATIN_ACCENTED;

	public static Term CYRILLIC;

	public static Term CYRILLIC_ACCENTED;

	public static Term CJK;

	public static Term CJK_ACCENTED;

	public static Term A11Y_OFF;

	public static Term IS_FLICKER;

	public static Term IS_NO_CHOICES;

	public static Term IS_FLICKER_COMPLETE;

	public static Term HONG_KONG;

	public static Term CHINA;

	public static Term TAIWAN;

	public static Term FRENCH_CANADA;

	public static Term IS_POPUP;

	public static Term IS_HUD;

	public static Term IS_DIALOGUE;

	public static Term HINDUSTANI;

	public static Term HINDUSTANI_ACCENTED;

	public static Term BENGALI;

	public static Term BENGALI_ACCENTED;

	public static Term TERM_29;

	public static Term TERM_30;

	public static Term TERM_31;

	public static Term TERM_32;

	public static Term TERM_33;

	public static Term TERM_34;

	public static Term TERM_35;

	public static Term TERM_36;

	/// <summary>
	/// LANGUAGES holds the languages' names (item i names language i, written in it), then come
	/// the option labels and the two words of the use-with line.
	/// </summary>
	public static Term LANGUAGES;

	public static Term OPT_SUBTITLE_NONE;

	public static Term OPT_SUBTITLE_SLOW;

	public static Term OPT_SUBTITLE_FAST;

	public static Term OPT_SUBTITLE_MANUAL;

	public static Term OPT_QUALITY_HIGH;

	public static Term OPT_QUALITY_LOW;

	public static Term PHYSIC;

	public static Term PHYSIC_PRE;

	/// <summary>
	/// Seconds per word for the SLOW option, one entry per language index, filled by
	/// LoadLocalizationTerms.
	/// </summary>
	public static float[] SUBTITLE_SLOW_SECONDS_PER_WORD;

	/// <summary>
	/// Same layout as the slow array and used by the FAST option; every entry set here is 0.04 s
	/// below its slow counterpart.
	/// </summary>
	public static float[] SUBTITLE_FAST_SECONDS_PER_WORD;

	/// <summary>
	/// Selects the speed branch: Cyrillic and CJK get fixed speeds whatever the language name,
	/// while Latin is split further by name.
	/// </summary>
	public enum ALPHABET
	{
		LATIN,
		CYRILLIC,
		CJK
	}
}
