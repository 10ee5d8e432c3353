/*
 * Holds the filled and empty images of one page indicator that the paginator toggles.
 */
using UnityEngine;
using UnityEngine.UI;

public class PagenatorToggle : MonoBehaviour
{
	public Image Fill;
	public Image Empty;
}
