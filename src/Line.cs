using UnityEngine;

/// <summary>
/// One drawn line: its points live on the LineRenderer; the width follows the zoom.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class Line : MonoBehaviour
{
    public bool createPaintLines;

    private LineRenderer lineRenderer;
    private Sprite dotSprite;
    private Vector2 dotScaleFactors;
    private float startWidth;
    private float endWidth;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 0;
    }

    public void SetSortingOrder(int order)
    {
        lineRenderer.sortingOrder = order;
    }

    public void SetMaterial(Material material)
    {
        lineRenderer.material = material;
    }

    public void SetDotSprite(Sprite sprite)
    {
        dotSprite = sprite;
    }

    public void SetDotScaleFactors(Vector2 factors)
    {
        dotScaleFactors = factors;
    }

    public void SetColor(Color color)
    {
        lineRenderer.startColor = color;
        lineRenderer.endColor = color;
    }

    public void SetWidth(float start, float end)
    {
        startWidth = start;
        endWidth = end;
        ScaleWidth(1f, 1f);
    }

    // A point equal to the last one is skipped, so a held still finger adds nothing.
    public void AddPoint(Vector3 point)
    {
        int count = lineRenderer.positionCount;
        if (count > 0 && lineRenderer.GetPosition(count - 1) == point)
            return;

        lineRenderer.positionCount = count + 1;
        lineRenderer.SetPosition(count, point);
    }

    public void ScaleWidth(float startScale, float endScale)
    {
        lineRenderer.startWidth = startWidth * startScale;
        lineRenderer.endWidth = endWidth * endScale;
    }
}
