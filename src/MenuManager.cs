/*
 * Shows and hides popups under PopUps/ and tracks the latest one shown in currentPopUpMenu;
 * closing clears that field only when the closed popup is the current one, so closing an older
 * popup keeps it.
 */
using UnityEngine;

/// <summary>
/// Opens and closes the popups under PopUps/. The last one opened is currentPopUpMenu.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public GameObject currentPopUpMenu;

    public void ShowPopUpMenu(GameObject menu)
    {
        menu.SetActive(true);
        // Each popup needs an AnimationHolder child; its Arrival state plays from the start only
        // when that child has an Animator.
        if (menu.transform.Find("AnimationHolder").GetComponent<Animator>() != null)
        {
            menu.transform.Find("AnimationHolder").GetComponent<Animator>().Play("Arrival", 0, 0f);
        }
        currentPopUpMenu = menu;
    }

    public void ShowPopUpMenu(string menuName)
    {
        ShowPopUpMenu(transform.Find("PopUps/" + menuName).gameObject);
    }

    public void ClosePopUpMenu(GameObject menu)
    {
        menu.SetActive(false);
        if (currentPopUpMenu == menu)
        {
            currentPopUpMenu = null;
        }
    }

    public void ClosePopUpMenu(string menuName)
    {
        ClosePopUpMenu(transform.Find("PopUps/" + menuName).gameObject);
    }
}
