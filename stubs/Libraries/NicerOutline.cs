// Replacement for the NicerOutline UI effect (not the original): nothing is drawn; the game only
// turns it on and off.
using UnityEngine;

public class NicerOutline : MonoBehaviour
{
}
