// Host example: starts the game as Unity would - the scenes registered, "Splash" loaded, the player
// loop at real-time pace until the game quits. PlayerPrefs are kept in GAME_PLAYERPREFS (or next to
// the program), so a second start finds the saved account.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        PlayerPrefs.UseFile(Environment.GetEnvironmentVariable("GAME_PLAYERPREFS") ?? Path.Combine(AppContext.BaseDirectory, "playerprefs.json"));
        Host.Start();
        ConsoleKeyboard.Listen();
        SceneManager.LoadScene("Splash");
        PlayerLoop.RunRealTime();
    }
}
