/*
 * Marker component whose GameObject MutateSpecialEffects shows and hides as the first info box.
 */
using UnityEngine;

public class MutationInfo_one : MonoBehaviour
{
}
