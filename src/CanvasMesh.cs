using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI polygon given by its corner points in local canvas space: filled as a fan from the centre,
/// or, with border set, drawn as an outline of borderWidth along the edges.
/// </summary>
public class CanvasMesh : MaskableGraphic
{
	public bool border;

	public float borderWidth = 2f;

	[SerializeField]
	private Vector2[] points_ = new Vector2[0];

	public Vector2[] points
	{
		get
		{
			return points_;
		}
		set
		{
			points_ = value;
			SetVerticesDirty();
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
		if (points_ == null || points_.Length < 3)
		{
			return;
		}
		if (border)
		{
			// One quad per edge, each widened by half the width to both sides.
			for (int i = 0; i < points_.Length; i++)
			{
				Vector2 a = points_[i];
				Vector2 b = points_[(i + 1) % points_.Length];
				Vector2 normal = new Vector2(a.y - b.y, b.x - a.x).normalized * (borderWidth * 0.5f);
				int start = vh.currentVertCount;
				vh.AddVert(a - normal, color, Vector2.zero);
				vh.AddVert(a + normal, color, Vector2.zero);
				vh.AddVert(b + normal, color, Vector2.zero);
				vh.AddVert(b - normal, color, Vector2.zero);
				vh.AddTriangle(start, start + 1, start + 2);
				vh.AddTriangle(start, start + 2, start + 3);
			}
			return;
		}
		Vector2 center = Vector2.zero;
		for (int i = 0; i < points_.Length; i++)
		{
			center += points_[i];
		}
		center /= points_.Length;
		vh.AddVert(center, color, Vector2.zero);
		for (int i = 0; i < points_.Length; i++)
		{
			vh.AddVert(points_[i], color, Vector2.zero);
		}
		for (int i = 0; i < points_.Length; i++)
		{
			vh.AddTriangle(0, 1 + i, 1 + (i + 1) % points_.Length);
		}
	}
}
