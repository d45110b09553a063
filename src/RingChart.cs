using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A ring split into one arc per value (one per player), each arc as long as its share of the whole
/// ring, with a label at its middle. The template arc and label are the first of each; more are
/// cloned beside them as needed. Shares move to new values over time (unscaled) unless set instant.
/// </summary>
public class RingChart : MonoBehaviour
{
	public RingMesh segmentTemplate;

	public Text labelTemplate;

	/// <summary>
	/// Distance of the labels from the centre, in the chart's local units.
	/// </summary>
	public float labelRadius = 1.5f;

	public float speed = 4f;

	private List<RingMesh> segments = new List<RingMesh>();

	private List<Text> labels = new List<Text>();

	private Color[] colors = new Color[0];

	private Color[] labelColors = new Color[0];

	private float[] shares = new float[0];

	private float[] targetShares = new float[0];

	public void SetColors(Color[] colors, Color[] labelColors)
	{
		this.colors = colors;
		this.labelColors = labelColors;
		UpdateColors();
	}

	/// <summary>
	/// Each arc gets its value's share of the sum, labelled as a percentage. With a sum of 0 every
	/// arc is empty.
	/// </summary>
	public void SetValues(float[] values, bool instant)
	{
		float total = 0f;
		for (int i = 0; i < values.Length; i++)
		{
			total += values[i];
		}
		float[] newShares = new float[values.Length];
		string[] texts = new string[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			newShares[i] = total > 0f ? values[i] / total : 0f;
			texts[i] = Mathf.RoundToInt(newShares[i] * 100f) + "%";
		}
		SetShares(newShares, texts, instant);
	}

	/// <summary>
	/// The shares are given as they are (they should add up to 1); the labels show the absolute
	/// values instead, e.g. the kill counts.
	/// </summary>
	public void SetValuesWithAbsoluteValueLabels(float[] values, float[] absoluteValues, bool instant)
	{
		string[] texts = new string[values.Length];
		for (int i = 0; i < values.Length; i++)
		{
			texts[i] = Mathf.RoundToInt(absoluteValues[i]).ToString();
		}
		SetShares(values, texts, instant);
	}

	private void SetShares(float[] newShares, string[] texts, bool instant)
	{
		EnsureCount(newShares.Length);
		float[] oldShares = shares;
		shares = new float[newShares.Length];
		for (int i = 0; i < shares.Length; i++)
		{
			shares[i] = instant ? newShares[i] : (i < oldShares.Length ? oldShares[i] : 0f);
		}
		targetShares = newShares;
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i].text = i < texts.Length ? texts[i] : "";
		}
		UpdateColors();
		UpdateSegments();
	}

	private void EnsureCount(int count)
	{
		if (segments.Count == 0)
		{
			segments.Add(segmentTemplate);
			labels.Add(labelTemplate);
		}
		while (segments.Count < count)
		{
			RingMesh segment = Instantiate(segmentTemplate);
			segment.transform.SetParent(segmentTemplate.transform.parent, false);
			segments.Add(segment);
			Text label = Instantiate(labelTemplate);
			label.transform.SetParent(labelTemplate.transform.parent, false);
			labels.Add(label);
		}
		for (int i = 0; i < segments.Count; i++)
		{
			segments[i].gameObject.SetActive(i < count);
			labels[i].gameObject.SetActive(i < count);
		}
	}

	private void UpdateColors()
	{
		for (int i = 0; i < segments.Count && i < colors.Length; i++)
		{
			segments[i].color = colors[i];
		}
		for (int i = 0; i < labels.Count && i < labelColors.Length; i++)
		{
			labels[i].color = labelColors[i];
		}
	}

	private void UpdateSegments()
	{
		// Arcs follow each other from the top of the ring.
		float angle = 0f;
		for (int i = 0; i < shares.Length; i++)
		{
			float length = shares[i] * Mathf.PI * 2f;
			segments[i].angle = angle;
			segments[i].length = length;
			segments[i].gameObject.SetActive(shares[i] > 0f);
			float middle = angle + length * 0.5f + Mathf.PI * 0.5f;
			labels[i].transform.localPosition = new Vector3(Mathf.Cos(middle), Mathf.Sin(middle), 0f) * labelRadius;
			labels[i].gameObject.SetActive(targetShares[i] > 0f);
			angle += length;
		}
	}

	private void Update()
	{
		bool moved = false;
		for (int i = 0; i < shares.Length; i++)
		{
			if (shares[i] != targetShares[i])
			{
				shares[i] = Mathf.MoveTowards(shares[i], targetShares[i], Time.unscaledDeltaTime * speed);
				moved = true;
			}
		}
		if (moved)
		{
			UpdateSegments();
		}
	}
}
