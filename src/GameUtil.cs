using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;

public static class GameUtil
{
    public static void EditorLog(string message)
    {
        Debug.Log(message);
    }

    public static void EditorError(string message)
    {
        Debug.LogError(message);
    }

    /// <summary>
    /// Thousands separated by commas: 16000 gives "16,000".
    /// </summary>
    public static string FormatInteger(int value)
    {
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Lower-case hex of the UTF-8 bytes' SHA-256.
    /// </summary>
    public static string SHA256HexHashString(string text)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>
    /// The device clock in unix seconds.
    /// </summary>
    public static int CurrentTimestamp()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// A node that holds a value: not missing, not empty and not JSON null.
    /// </summary>
    public static bool Present(JSONNode node)
    {
        return node != null && !string.IsNullOrEmpty(node.Value) && node.Value != "null";
    }

    /// <summary>
    /// withUnits: "1h 2m 3s", leaving out leading zero units ("45s"). Otherwise "01:02:03", or
    /// "02:03" with hideZeroHours while under an hour.
    /// </summary>
    public static string ConvertToHMS(int totalSeconds, bool withUnits, bool hideZeroHours = false)
    {
        totalSeconds = Math.Max(0, totalSeconds);
        int hours = totalSeconds / 3600;
        int minutes = totalSeconds / 60 % 60;
        int seconds = totalSeconds % 60;
        if (withUnits)
        {
            if (hours > 0)
            {
                return string.Format("{0}h {1}m {2}s", hours, minutes, seconds);
            }
            return minutes > 0 ? string.Format("{0}m {1}s", minutes, seconds) : string.Format("{0}s", seconds);
        }
        if (hideZeroHours && hours == 0)
        {
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }
        return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);
    }

    /// <summary>
    /// Hex colour, without '#', for a stat change: up for a positive share, down otherwise.
    /// </summary>
    public static string StatsColor(float change)
    {
        return ColorUtility.ToHtmlStringRGB(change > 0 ? Constants.STATS_UP_COLOR : Constants.STATS_DOWN_COLOR);
    }

    public static string StatsSign(float change)
    {
        return change < 0 ? "-" : "+";
    }

    /// <summary>
    /// Mirrors the object horizontally.
    /// </summary>
    public static void FlipObject(Transform transform)
    {
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
    }
}
