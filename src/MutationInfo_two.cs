/*
 * A second info panel that starts hidden and whose close button ends the mutation effect.
 */
using UnityEngine;

public class MutationInfo_two : MonoBehaviour
{
    public MutateSpecialEffects mainMutationSpecialEffect;
    public void init()
    {
        gameObject.SetActive(false);
    }
    public void onCLoseButtonPress()
    {
        mainMutationSpecialEffect.mutationEnded();
    }
}
