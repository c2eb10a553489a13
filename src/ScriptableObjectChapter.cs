using UnityEngine;

/// <summary>
/// Sits in each chapter scene and hands the chapter's settings asset to StoryManager and
/// BackgroundHandler.
/// </summary>
public class ScriptableObjectChapter : MonoBehaviour
{
    public ChapterManager scriptableObj;
}
