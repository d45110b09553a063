/*
 * One result-screen entry, grouping a ring chart with its title and value texts. Its RectTransform
 * is looked up on first access and cached.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultChartItem : MonoBehaviour
{
    public RingChart chart;
    public Text title, chartValue;
    private RectTransform rectTransform_;
    public RectTransform rectTransform
    {
        get
        {
            if(null == rectTransform_)
                rectTransform_ = GetComponent<RectTransform>();
            return rectTransform_;
        }
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
