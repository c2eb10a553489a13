using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One actor of the chapter (Character_ + actor). Outfit, hairstyle and glasses are saved in
/// PlayerPrefs under the actor's name, so a resumed chapter shows them again.
/// </summary>
public class StoryCharacter : MonoBehaviour
{
    /// <summary>
    /// The actor's name from the script, not the object's name. SMS and Call objects are renamed to
    /// the sender while they are in use.
    /// </summary>
    public new string name;
    public bool actorIsSpecialType;
    public Vector3 scaleOnScene = Vector3.one;

    /// <summary>
    /// Set when the chapter's progress was reset: the characters then keep their defaults instead
    /// of the saved outfits. MainScene clears it.
    /// </summary>
    public static bool deleteDressUpDueToResetProgress;

    [Header("Anima2D:")]
    public Transform outfitsHolder;
    public Transform hairstylesHolder;
    [Header("Simple 2D:")]
    public Image outfitImage;
    public Sprite[] outfits = new Sprite[0];
    public Image hairImage;
    public Sprite[] hairstyles = new Sprite[0];
    [Space]
    public GameObject glasses;

    void Start()
    {
        if (deleteDressUpDueToResetProgress)
        {
            return;
        }

        if (PlayerPrefs.HasKey("Outfit_" + name))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                SetupOutfitForCharacter(PlayerPrefs.GetString("Outfit_" + name));
            }
            else
            {
                SetupOutfitForCharacter_simple2D(PlayerPrefs.GetString("Outfit_" + name));
            }
        }
        if (PlayerPrefs.HasKey("Hair_" + name))
        {
            if (GlobalVariables.characterTypeIsAnima2D)
            {
                SetupHairForCharacter(PlayerPrefs.GetString("Hair_" + name));
            }
            else
            {
                SetupHairForCharacter_simple2D(PlayerPrefs.GetString("Hair_" + name));
            }
        }
        if (glasses != null)
        {
            glasses.SetActive(!PlayerPrefs.HasKey("GlassesOff_" + name));
        }
    }

    public void SetupOutfitForCharacter(string outfitName)
    {
        ShowOnly(outfitsHolder, outfitName);
        PlayerPrefs.SetString("Outfit_" + name, outfitName);
    }

    public void SetupHairForCharacter(string hairName)
    {
        ShowOnly(hairstylesHolder, hairName);
        PlayerPrefs.SetString("Hair_" + name, hairName);
    }

    public void SetupOutfitForCharacter_simple2D(int index)
    {
        if (index >= 0 && index < outfits.Length)
        {
            outfitImage.sprite = outfits[index];
            PlayerPrefs.SetString("Outfit_" + name, outfits[index].name);
        }
    }

    public void SetupOutfitForCharacter_simple2D(string outfitName)
    {
        // An unknown name gives -1, which changes nothing.
        SetupOutfitForCharacter_simple2D(IndexOfSprite(outfits, outfitName));
    }

    public void SetupHairForCharacter_simple2D(int index)
    {
        if (index >= 0 && index < hairstyles.Length)
        {
            hairImage.sprite = hairstyles[index];
            PlayerPrefs.SetString("Hair_" + name, hairstyles[index].name);
        }
    }

    public void SetupHairForCharacter_simple2D(string hairName)
    {
        SetupHairForCharacter_simple2D(IndexOfSprite(hairstyles, hairName));
    }

    public void ToggleGlasses(bool glassesOn)
    {
        glasses.SetActive(glassesOn);
        if (glassesOn)
        {
            PlayerPrefs.DeleteKey("GlassesOff_" + name);
        }
        else
        {
            PlayerPrefs.SetInt("GlassesOff_" + name, 1);
        }
        PlayerPrefs.Save();
    }

    int IndexOfSprite(Sprite[] sprites, string spriteName)
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i].name.Equals(spriteName))
            {
                return i;
            }
        }
        return -1;
    }

    void ShowOnly(Transform holder, string childName)
    {
        for (int i = 0; i < holder.childCount; i++)
        {
            holder.GetChild(i).gameObject.SetActive(holder.GetChild(i).name.Equals(childName));
        }
    }
}
