// Sign-in stand-in (not the Facebook SDK): signs in a stand-in identity, hands it to the game's
// Facebook variables through fillIdentity (wired by the host) and reports success.
using System;

public class FbManager
{
    static FbManager instance;
    public static FbManager Instance { get { return instance ?? (instance = new FbManager()); } }

    /// <summary>Receives id, token for business, name and email.</summary>
    public Action<string, string, string, string> fillIdentity;

    public void FbInit(Action onSuccess, Action onCancel, Action<object> onFail)
    {
        string id = "standin-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        fillIdentity?.Invoke(id, "token-" + id, "Stand-in Player", id + "@example.com");
        onSuccess();
    }
}
