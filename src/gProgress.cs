using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Progress panel shown while the catalogue updates.
/// </summary>
public class gProgress : MonoBehaviour
{
    public Text txtCaption;

    public void Show(bool bShowCaption, string caption)
    {
        txtCaption.text = bShowCaption ? caption : string.Empty;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
