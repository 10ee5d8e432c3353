/*
 * A shared float held in an asset, set directly or through SetValue.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Variables/FloatVariable")]
public class FloatVariable : ScriptableObject
{
    public float Value;

    public void SetValue(float value)
    {
        Value = value;
    }
}
