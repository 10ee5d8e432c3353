/*
 * Deactivates its own GameObject when OnAnimComplete is called, so a finished effect stays hidden
 * until it is shown again.
 */
using UnityEngine;

public class LevelUpImage : MonoBehaviour
{
    //============================================================
    // Public Functions
    //============================================================
    public void OnAnimComplete()
    {
        gameObject.SetActive(false);
    }
}
