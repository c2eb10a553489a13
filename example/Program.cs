// The start: plays the part of the Unity player. It registers the scene stand-ins, loads MainScene,
// runs frames with a fixed simulated step until the game waits for the player, prints what is on
// screen and passes on the player's taps, one line of standard input per action:
//   a chapter number in the main scene, Enter to tap, an answer's number, h for the home button,
//   y/n in a dialog, a name in the name popup, Enter for the selfie shutter or a message's OK, q to quit.
// --test-mode sends EnableTestMode and --disable-log sends DisableLog to GlobalVariables, as the
// host's SendMessage would.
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
        if (args.Contains("--disable-log"))
        {
            GameObject.Find("GlobalVariables").SendMessage("DisableLog");
        }
        if (args.Contains("--test-mode"))
        {
            GameObject.Find("GlobalVariables").SendMessage("EnableTestMode");
        }

        string shown = null;
        while (true)
        {
            Scenes.WaitForPlayer();
            List<string> screen = Scenes.Screen();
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
                Scenes.Click("ButtonOK");
            }
            else if (popup.name == "PopUpDialog" && (line == "y" || line == "n"))
            {
                Scenes.Click(line == "y" ? "ButtonYES" : "ButtonNO");
            }
            else if (popup.name == "PopUpMessage")
            {
                Scenes.Click("ButtonOK");
            }
        }
        else if (MainScene.Instance != null)
        {
            if (int.TryParse(line, out number)) Scenes.Click("Chapter" + number.ToString("00"));
        }
        else if (line == "h")
        {
            Scenes.Click("ButtonHome");
        }
        else if (int.TryParse(line, out number))
        {
            if (number >= 1 && number <= Scenes.answersOnScreen.Count) Scenes.answersOnScreen[number - 1].GetComponent<Button>().onClick.Invoke();
        }
        else if (!Scenes.Click("ButtonShutter"))
        {
            Scenes.Click("ButtonTap");
        }
    }
}
