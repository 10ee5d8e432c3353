// Host example: the keyboard and the screen's buttons for a person at the console. While the
// create-account menu shows, the next line typed is the new player's name; otherwise "back" is the
// back button, "ok" and "close" press the dialog's buttons and "quit" quits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ConsoleKeyboard : MonoBehaviour
{
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    static bool listening;
    static readonly Dictionary<string, Action> commands = new Dictionary<string, Action>
    {
        { "back", () => Input.PressKey(KeyCode.Escape) },
        { "ok", () => { if (MessageDialogue.isActive) MessageDialogue.Instance.OnConfirmButtonPress(); } },
        { "close", () => { if (MessageDialogue.isActive) MessageDialogue.Instance.OnCloseButtonPress(); } },
        { "quit", Application.Quit }
    };
    bool prompted;

    /// <summary>Reads the console on a thread of its own; the lines wait for the player loop.</summary>
    public static void Listen()
    {
        listening = true;
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line.Trim());
        }) { IsBackground = true }.Start();
    }

    void Update()
    {
        if (!listening) return;
        CreateAccountMenu createAccount = Host.assets.splashMenuManager.createAccountMenu;
        bool asking = createAccount != null && createAccount.gameObject.activeInHierarchy && !MessageDialogue.isActive;
        if (asking && !prompted) Console.WriteLine("Type your player name and press Enter:");
        prompted = asking;
        // A name typed before Splash asks for it waits for the question.
        if (!lines.TryPeek(out string line) || !asking && !commands.ContainsKey(line) && SceneManager.activeSceneName == "Splash") return;
        lines.TryDequeue(out line);
        if (asking)
        {
            createAccount.playerNameInput.text = line;
            createAccount.OnConfirmButtonPress();
        }
        else if (commands.ContainsKey(line))
        {
            commands[line]();
        }
    }
}
