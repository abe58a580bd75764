/*
 * Holds a category list item's data and keeps its "+N" badge in step with new_count.
 */
using UnityEngine;
using UnityEngine.UI;

public class li_cat_props : MonoBehaviour 
{
    public int id;
    public string caption;
    public int order;
    int m_new_count;

    public int flag;

    Text btnNewCount;

    public int new_count
    {
        get { return m_new_count; }
        // A value of 3 shows "+3"; 0 or less hides the btnNew object.
        set
        {
            m_new_count = value;

            btnNewCount.text = "+" + m_new_count.ToString();
            btnNewCount.transform.parent.gameObject.SetActive(m_new_count > 0);
        }
    }

	protected void Awake()
	{
        btnNewCount = transform.Find("btnNew/txt").GetComponent<Text>();
        m_new_count = 0;
	}
}
