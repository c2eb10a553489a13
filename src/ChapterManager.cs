/*
 * A chapter's settings asset with name-based lookups over its arrays of scripts, actors, clothes,
 * hair, answer thumbnails and backgrounds. Each lookup is a linear search with case-sensitive
 * Equals that returns the first match, or -1 or null when nothing matches. The four flags are what
 * StoryManager copies into GlobalVariables for the chapter, and AssetBundleManager copies them
 * back from the app's own instance afterwards.
 */
using UnityEngine;

/// <summary>
/// The chapter's settings asset: its scripts per language, character types and thumbnails, answer
/// thumbnails and backgrounds.
/// </summary>
public class ChapterManager : ScriptableObject
{
    /// <summary>
    /// BackgroundHandler passes the member's name to Animator.Play as a state name, so LeftToRight
    /// plays the state "LeftToRight"; renaming a member needs the matching Animator state.
    /// </summary>
    public enum BgEffects { LeftToRight, FadeOutFadeIn }

    [System.Serializable]
    public struct ChapterLanguage
    {
        public string language;
        public TextAsset chapterXML;
    }

    [System.Serializable]
    public class CharacterThumbnail
    {
        public string actorName;
        public Sprite thumbnail;
        public StoryManager.PhoneThumbnail[] clothesSimple = new StoryManager.PhoneThumbnail[0];
        public StoryManager.PhoneThumbnail[] hairstylesSimple = new StoryManager.PhoneThumbnail[0];
    }

    public BgEffects backgroundEffects;

    [Header("Chapter XML:")]
    public TextAsset chapter_en;
    public TextAsset chapter_br;
    public TextAsset chapter_de;
    public TextAsset chapter_es;
    public TextAsset chapter_fr;
    public TextAsset chapter_id;
    public TextAsset chapter_it;
    public TextAsset chapter_pt;
    public TextAsset chapter_ru;
    public TextAsset chapter_sr;
    public TextAsset chapter_tr;
    [Tooltip("Languages added later, checked before the fields above")]
    public ChapterLanguage[] chapterLanguages = new ChapterLanguage[0];

    [Space]
    public bool naratorHasNoCharacter = true;
    public bool pingPongCharacterPositions = true;
    public bool characterTypeIsAnima2D = false;
    public bool thumbsForClothesAndHair = false;

    [Space]
    public CharacterThumbnail[] characterThumbnails = new CharacterThumbnail[0];
    public StoryManager.PhoneThumbnail[] answerThumbnails = new StoryManager.PhoneThumbnail[0];
    public Sprite[] backgrounds = new Sprite[0];

    /// <summary>
    /// Searches only chapterLanguages, not the per-language fields; null tells the caller that the
    /// code, such as "en", has no entry there.
    /// </summary>
    public TextAsset FindChapterXML(string language)
    {
        for (int i = 0; i < chapterLanguages.Length; i++)
        {
            if (chapterLanguages[i].language.Equals(language))
            {
                return chapterLanguages[i].chapterXML;
            }
        }
        return null;
    }

    public int GetIndexOfActor(string actorName)
    {
        for (int i = 0; i < characterThumbnails.Length; i++)
        {
            if (characterThumbnails[i].actorName.Equals(actorName))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// actorIndex must be a valid index into characterThumbnails, such as a non-negative result of
    /// GetIndexOfActor; -1 throws.
    /// </summary>
    public int GetIndexOfClothes2D(string clothesName, int actorIndex)
    {
        return GetIndexOfThumbnail(characterThumbnails[actorIndex].clothesSimple, clothesName);
    }

    public int GetIndexOfHair2D(string hairName, int actorIndex)
    {
        return GetIndexOfThumbnail(characterThumbnails[actorIndex].hairstylesSimple, hairName);
    }

    public Sprite FindAnswerThumbnail(string thumbnailName)
    {
        int index = GetIndexOfThumbnail(answerThumbnails, thumbnailName);
        // An unknown name gives null rather than an exception.
        return index >= 0 ? answerThumbnails[index].thumbnail : null;
    }

    public Sprite FindBackground(string backgroundName)
    {
        for (int i = 0; i < backgrounds.Length; i++)
        {
            // Compares the sprite's asset name, so "Park" matches only a sprite named exactly
            // "Park", not "park".
            if (backgrounds[i].name.Equals(backgroundName))
            {
                return backgrounds[i];
            }
        }
        return null;
    }

    int GetIndexOfThumbnail(StoryManager.PhoneThumbnail[] thumbnails, string thumbnailName)
    {
        for (int i = 0; i < thumbnails.Length; i++)
        {
            if (thumbnails[i].name.Equals(thumbnailName))
            {
                return i;
            }
        }
        return -1;
    }
}
