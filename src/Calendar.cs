using TMPro;
using UnityEngine;

/// <summary>
/// The calendar narrator's page. It shows a random day and month, once per run of calendar lines.
/// </summary>
public class Calendar : MonoBehaviour
{
    /// <summary>
    /// True while consecutive calendar lines are shown; StoryManager clears it.
    /// </summary>
    public static bool animating;

    public TextMeshProUGUI dayText;
    public TextMeshProUGUI monthText;

    private string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

    public void RandomizeCalendar()
    {
        dayText.text = Random.Range(1, 29).ToString();
        monthText.text = months[Random.Range(0, months.Length)];
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().Play("TurnPage", 0, 0f);
        }
    }
}
