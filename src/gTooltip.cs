using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class gTooltip : MonoBehaviour
{
    public Animator m_animator;
    private Text m_text;
    private RectTransform trans;

    public int DisplayTime = 0;
    private bool m_visible;

    public bool IsVisible
    {
        get { return m_visible; }
    }

    /// <summary>
    /// A displaytime of 0 falls back to DisplayTime.
    /// </summary>
    public void ShowTip(string value, int displaytime = 0)
    {
        m_text.text = value;
        m_animator.SetBool("IsOpen", true);
        m_visible = true;

        // The close timer of an earlier tip is stopped, so it cannot hide this one early.
        StopAllCoroutines();
        StartCoroutine(Close(displaytime));
    }

    /// <summary>
    /// With the Awake default, a tip shown without a time stays open for 4 seconds.
    /// </summary>
    IEnumerator Close(int seconds = 0) // displaying time
    {
        if (seconds == 0)
            seconds = DisplayTime;

        yield return new WaitForSeconds(seconds);
        HideTip();
    }

    public void HideTip()
    {
        m_animator.SetBool("IsOpen", false);
        m_visible = false;
    }

    void Awake()
    {
        // The object is forced active, since coroutines cannot start on an inactive object.
        if (!gameObject.activeSelf) // Let this script be always active - because of coroutines and AWAKE function
            gameObject.SetActive(true);

        trans = transform.FindChild("backgroud").GetComponent<RectTransform>();
        m_animator = GetComponent<Animator>();
        m_text = GetComponentInChildren<Text>();
        m_text.text = string.Empty;
        // Overrides any value set in the inspector.
        DisplayTime = 4;
        HideTip();
    }
}
