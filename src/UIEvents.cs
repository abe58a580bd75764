using UnityEngine;

/// <summary>
/// Pointer state for DrawManager: whether the held press began on the draw area, and whether the
/// pointer is over a shown slider. Runs before DrawManager's Update.
/// </summary>
[DefaultExecutionOrder(-100)]
public class UIEvents : MonoBehaviour
{
    public bool pointerOverSliders;

    private DrawManager drawManager;

    void Start()
    {
        drawManager = FindObjectOfType<DrawManager>();
    }

    void Update()
    {
        pointerOverSliders = IsPointerOver(drawManager.toolWidthSlider) || IsPointerOver(drawManager.backgroundTransperencySlider) || IsPointerOver(drawManager.transperencySlider);

        if (Input.GetMouseButtonDown(0))
            DrawManager.clickDownOnDrawArea = IsPointerOver(drawManager.drawArea.transform);
        else if (!Input.GetMouseButton(0))
            DrawManager.clickDownOnDrawArea = false;
    }

    static bool IsPointerOver(Component item)
    {
        if (!item.gameObject.activeInHierarchy)
            return false;

        RectTransform rt = item.GetComponent<RectTransform>();
        Vector2 min = Camera.main.WorldToScreenPoint(rt.TransformPoint(rt.rect.min));
        Vector2 max = Camera.main.WorldToScreenPoint(rt.TransformPoint(rt.rect.max));
        Vector3 p = Input.mousePosition;
        return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
    }
}
