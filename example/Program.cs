// The start: plays the part of the Unity player. It registers the scene stand-ins, loads MainScene,
// runs frames with a fixed simulated step until the game waits for the player, prints what is on
// screen and passes on the player's taps, one line of standard input per action:
//   a chapter number in the main scene, Enter to tap, an answer's number, h for the home button,
//   y/n in a dialog, a name in the name popup, Enter for the selfie shutter or a message's OK, q to quit.
// --test-mode sends EnableTestMode to GlobalVariables, as the host's SendMessage would.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        Scenes.Register();
        SceneManager.LoadScene("MainScene");
        Player.Frame();
        if (args.Contains("--test-mode"))
        {
            GameObject.Find("GlobalVariables").SendMessage("EnableTestMode");
        }

        string shown = null;
        while (true)
        {
            WaitForPlayer();
            List<string> screen = Screen();
            string text = string.Join("\n", screen);
            if (text != shown)
            {
                Console.WriteLine("--- " + Application.loadedLevelName + " ---");
                Console.WriteLine(text);
                shown = text;
            }
            Console.Write("> ");
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "q")
            {
                break;
            }
            Act(line.Trim());
        }
        // Unity writes PlayerPrefs when the app quits.
        PlayerPrefs.Save();
    }

    /// <summary>Runs frames until the screen has not changed for three simulated seconds.</summary>
    static void WaitForPlayer()
    {
        string last = null;
        float still = 0f;
        for (float t = 0f; t < 30f && still < 3f; t += Player.Step)
        {
            Player.Frame();
            string now = string.Join("\n", Screen());
            still = now == last ? still + Player.Step : 0f;
            last = now;
        }
    }

    /// <summary>What is on screen: active, shown objects' texts and sprites, answers numbered.</summary>
    static List<string> Screen()
    {
        List<string> lines = new List<string>();
        answers = new List<Transform>();
        foreach (Transform root in Roots())
        {
            Collect(root, lines);
        }
        return lines;
    }

    static List<Transform> answers = new List<Transform>();

    static IEnumerable<Transform> Roots()
    {
        GameObject canvas = GameObject.Find("Canvas");
        return canvas == null ? new Transform[0] : new[] { canvas.transform };
    }

    static void Collect(Transform t, List<string> lines)
    {
        if (!t.gameObject.activeSelf) return;
        Animator animator = t.GetComponent<Animator>();
        if (animator != null && animator.CurrentState().StartsWith("Hide")) return;
        if (t.GetComponent<ChoiceButton>() != null && ChoicesShown(t))
        {
            answers.Add(t);
            lines.Add("  " + answers.Count + ") ");
        }
        string text = t.GetComponent<TextMeshProUGUI>() != null && t.GetComponent<TextMeshProUGUI>().enabled ? t.GetComponent<TextMeshProUGUI>().text :
            t.GetComponent<Text>() != null ? t.GetComponent<Text>().text : string.Empty;
        Image image = t.GetComponent<Image>();
        if (image != null && image.enabled && image.sprite != null) text = "[" + image.sprite.name + "]";
        if (image != null && lines.Count > 0 && lines[lines.Count - 1].EndsWith("]") && text.Length > 0)
        {
            lines[lines.Count - 1] += " " + text;
        }
        else if (text.Length > 0)
        {
            if (lines.Count > 0 && lines[lines.Count - 1].EndsWith(") ")) lines[lines.Count - 1] += text; else lines.Add(text);
        }
        // Answers are listed in the order of the script: the hierarchy holds them reversed.
        IEnumerable<Transform> children = t.Cast<Transform>();
        if (t.name == "TextChoices") children = children.Reverse();
        foreach (Transform child in children) Collect(child, lines);
    }

    static bool ChoicesShown(Transform answer)
    {
        for (Transform t = answer; t != null; t = t.parent)
        {
            if (t.GetComponent<Animator>() != null && t.GetComponent<Animator>().CurrentState() == "ShowChoices") return true;
        }
        return false;
    }

    static List<Button> Buttons(string name)
    {
        return Roots().SelectMany(r => Hierarchy(r)).Select(t => t.GetComponent<Button>())
            .Where(b => b != null && b.name == name && b.interactable && b.gameObject.activeInHierarchy).ToList();
    }

    static IEnumerable<Transform> Hierarchy(Transform t)
    {
        yield return t;
        foreach (Transform child in t.Cast<Transform>().ToList()) foreach (Transform d in Hierarchy(child)) yield return d;
    }

    static void Click(string name)
    {
        Button button = Buttons(name).FirstOrDefault();
        if (button != null) button.onClick.Invoke();
    }

    static void Act(string line)
    {
        int number;
        MenuManager menu = UnityEngine.Object.FindObjectOfType<MenuManager>();
        GameObject popup = menu == null ? null : menu.currentPopUpMenu;
        if (popup != null && popup.activeInHierarchy)
        {
            if (popup.name == "PopUpEnterCharacterName")
            {
                popup.transform.Find("AnimationHolder/Body/InputField").GetComponent<TMP_InputField>().text = line;
                Click("ButtonOK");
            }
            else if (popup.name == "PopUpDialog" && (line == "y" || line == "n"))
            {
                Click(line == "y" ? "ButtonYES" : "ButtonNO");
            }
            else if (popup.name == "PopUpMessage")
            {
                Click("ButtonOK");
            }
        }
        else if (MainScene.Instance != null)
        {
            if (int.TryParse(line, out number)) Click("Chapter" + number.ToString("00"));
        }
        else if (line == "h")
        {
            Click("ButtonHome");
        }
        else if (int.TryParse(line, out number))
        {
            if (number >= 1 && number <= answers.Count) answers[number - 1].GetComponent<Button>().onClick.Invoke();
        }
        else if (Buttons("ButtonShutter").Count > 0)
        {
            Click("ButtonShutter");
        }
        else
        {
            Click("ButtonTap");
        }
    }
}
