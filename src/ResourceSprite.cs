using UnityEngine;

/// <summary>
/// A coin or orb that flies from where a resource came from to its bar, then hands itself back.
/// </summary>
public class ResourceSprite : MonoBehaviour
{
    private ResourceBar resourceBar;

    public void Init(Transform fromObject, ResourceBar resourceBar)
    {
        this.resourceBar = resourceBar;
        transform.position = fromObject.position;
        gameObject.SetActive(true);
        // Each sprite takes its own time, so a batch arrives as a stream.
        iTween.MoveTo(gameObject, iTween.Hash("position", resourceBar.transform.position, "time", Random.Range(0.4f, 0.8f),
            "easetype", iTween.EaseType.linear, "oncomplete", "OnArrive"));
    }

    private void OnArrive()
    {
        gameObject.SetActive(false);
        resourceBar.OnReceiveResourceSprite(this);
    }
}
