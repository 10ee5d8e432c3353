using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh process for each test: no objects, empty PlayerPrefs, the dialog prefab.</summary>
public static class TestHost
{
    public static void Fresh()
    {
        PlayerLoop.Reset();
        PlayerPrefs.UseFile(Path.GetTempFileName());
        Debug.messages.Clear();
        var dialog = GameObject.NewPrefab("MessageDialogue");
        var view = dialog.AddComponent<MessageDialogue>();
        view.messageText = Child<Text>(dialog, "Message");
        view.confirmButton = Child<Button>(dialog, "Confirm");
        view.confirmButtonText = Child<Text>(view.confirmButton.gameObject, "Label");
        view.closeButton = Child<Button>(dialog, "Close");
        view.closeButtonText = Child<Text>(view.closeButton.gameObject, "Label");
        Resources.Register("Prefabs/MessageDialogue", dialog);
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child.AddComponent<T>();
    }
}
