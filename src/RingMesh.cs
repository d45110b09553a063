/*
 * Keeps the settings of a mesh built by RingMeshGenerator and rebuilds that mesh when they change.
 * Each public property stores its serialized field and raises the changed flag only when the value
 * differs. Update then calls Commit, which copies every setting into the generator, has it fill a
 * mesh kept by this component, and afterwards clamps segments, gap and fillAmount. Reset adds the
 * MeshFilter and MeshRenderer that Commit relies on.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class RingMesh : MonoBehaviour
{
	[SerializeField]
	private float radius_ = 1f;

	[SerializeField]
	private int segments_ = 32;

	[SerializeField]
	private int details_;

	[SerializeField]
	private float gap_;

	[SerializeField]
	private RingMeshGenerator.GapType gapType_;

	[SerializeField]
	private bool fixedGap_;

	[SerializeField]
	private float angle_;

	[SerializeField]
	private float length_ = (float)Math.PI * 2f;

	[SerializeField]
	private bool invert_;

	[SerializeField]
	private float fillAmount_ = 1f;

	[SerializeField]
	private bool fillFullSegments_ = true;

	[SerializeField]
	private RingMeshGenerator.RoundingType roundingType_;

	[SerializeField]
	private float thickness_ = 0.25f;

	[SerializeField]
	private Sprite sprite_;

	[SerializeField]
	private RingMeshGenerator.TextureType textureType_;

	[SerializeField]
	private bool flipTexture_;

	[SerializeField]
	private Color color_ = Color.white;

	private bool changed_;

	private RingMeshGenerator meshGenerator = new RingMeshGenerator();

	private Mesh mesh;

	/// <summary>
	/// The setter can only raise the flag: assigning false keeps an earlier true, so a setter that
	/// finds no difference never cancels a pending rebuild.
	/// </summary>
	private bool changed
	{
		get
		{
			return changed_;
		}
		set
		{
			changed_ = value || changed_;
		}
	}

	public float radius
	{
		get
		{
			return radius_;
		}
		set
		{
			// Comparing before storing means that assigning the current value leaves changed
			// untouched; every property below follows this pattern.
			changed = radius_ != value;
			radius_ = value;
		}
	}

	public int segments
	{
		get
		{
			return segments_;
		}
		set
		{
			changed = segments_ != value;
			segments_ = value;
		}
	}

	public int details
	{
		get
		{
			return details_;
		}
		set
		{
			changed = details_ != value;
			details_ = value;
		}
	}

	public float gap
	{
		get
		{
			return gap_;
		}
		set
		{
			changed = gap_ != value;
			gap_ = value;
		}
	}

	public RingMeshGenerator.GapType gapType
	{
		get
		{
			return gapType_;
		}
		set
		{
			changed = gapType_ != value;
			gapType_ = value;
		}
	}

	public bool fixedGap
	{
		get
		{
			return fixedGap_;
		}
		set
		{
			changed = fixedGap_ != value;
			fixedGap_ = value;
		}
	}

	public float angle
	{
		get
		{
			return angle_;
		}
		set
		{
			changed = angle_ != value;
			angle_ = value;
		}
	}

	public float length
	{
		get
		{
			return length_;
		}
		set
		{
			changed = length_ != value;
			length_ = value;
		}
	}

	public bool invert
	{
		get
		{
			return invert_;
		}
		set
		{
			changed = invert_ != value;
			invert_ = value;
		}
	}

	public float fillAmount
	{
		get
		{
			return fillAmount_;
		}
		set
		{
			changed = fillAmount_ != value;
			fillAmount_ = value;
		}
	}

	public bool fillFullSegmemts
	{
		get
		{
			return fillFullSegments_;
		}
		set
		{
			changed = fillFullSegments_ != value;
			fillFullSegments_ = value;
		}
	}

	public RingMeshGenerator.RoundingType roundingType
	{
		get
		{
			return roundingType_;
		}
		set
		{
			changed = roundingType_ != value;
			roundingType_ = value;
		}
	}

	public float thickness
	{
		get
		{
			return thickness_;
		}
		set
		{
			changed = thickness_ != value;
			thickness_ = value;
		}
	}

	public Sprite sprite
	{
		get
		{
			return sprite_;
		}
		set
		{
			changed = sprite_ != value;
			sprite_ = value;
		}
	}

	public RingMeshGenerator.TextureType textureType
	{
		get
		{
			return textureType_;
		}
		set
		{
			changed = textureType_ != value;
			textureType_ = value;
		}
	}

	public bool flipTexture
	{
		get
		{
			return flipTexture_;
		}
		set
		{
			changed = flipTexture_ != value;
			flipTexture_ = value;
		}
	}

	public Color color
	{
		get
		{
			return color_;
		}
		set
		{
			changed = (color_ != value);
			color_ = value;
		}
	}

	public RingMesh()
	{
	}

	/// <summary>
	/// Unity calls this when the component is added or reset. It adds a missing MeshFilter and
	/// MeshRenderer, turns shadows off, and creates a Sprites/Default material only if the renderer
	/// has none.
	/// </summary>
	private void Reset()
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (GetComponent<MeshFilter>() == null)
		{
			base.gameObject.AddComponent<MeshFilter>();
		}
		if (null == meshRenderer)
		{
			meshRenderer = base.gameObject.AddComponent<MeshRenderer>();
		}
		meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		meshRenderer.receiveShadows = false;
		if (null == meshRenderer.sharedMaterial)
		{
			meshRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
		}
	}

	/// <summary>
	/// ExecuteInEditMode makes this run in the editor as well as in play mode.
	/// </summary>
	private void Update()
	{
		if (changed)
		{
			Commit();
		}
	}

	/// <summary>
	/// Pushes every setting into the generator and rebuilds the mesh in place; the mesh is
	/// created once and then reused.
	/// </summary>
	public void Commit()
	{
		// GetComponent<MeshFilter>() must find a filter here, or the assignment below throws;
		// Reset provides one.
		if (null == mesh)
		{
			// A new mesh is made for this component, so other objects and mesh assets keep
			// their own geometry.
			mesh = new Mesh();
			GetComponent<MeshFilter>().sharedMesh = mesh;
			if (null == mesh)
			{
				GetComponent<MeshFilter>().mesh = (mesh = new Mesh());
			}
		}
		meshGenerator.angle = angle;
		meshGenerator.color = color;
		meshGenerator.details = details;
		meshGenerator.fillAmount = fillAmount;
		meshGenerator.fillFullSegments = fillFullSegmemts;
		meshGenerator.roundingType = roundingType;
		meshGenerator.flipTexture = flipTexture;
		meshGenerator.gap = gap;
		meshGenerator.gapType = gapType;
		meshGenerator.fixedGap = fixedGap;
		meshGenerator.invert = invert;
		meshGenerator.length = length;
		meshGenerator.segments = segments;
		// The generator takes a full width and height, so the radius is doubled on both axes:
		// radius 1 gives (2, 2).
		meshGenerator.size = new Vector2(radius, radius) * 2f;
		meshGenerator.sprite = sprite;
		meshGenerator.textureType = textureType;
		meshGenerator.thickness = thickness;
		meshGenerator.Populate(mesh);
		// These clamps run after Populate, so the mesh just built used the raw values. They go
		// through the setters, so a value they alter raises changed and the next Update rebuilds:
		// gap 1.5 becomes 1 because the setter sees 1.5 != 1, and segments 0 becomes 1 the same
		// way.
		if (segments < 1)
		{
			segments = 1;
		}
		gap = Mathf.Clamp01(gap);
		fillAmount = Mathf.Clamp01(fillAmount);
		// The sprite's texture goes onto the shared material, so every renderer sharing that
		// material shows it; with no sprite the material is left alone.
		if (null != sprite)
		{
			Renderer targetRenderer = GetComponent<Renderer>();
			if (null == targetRenderer.sharedMaterial)
			{
				targetRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
			}
			targetRenderer.sharedMaterial.mainTexture = sprite.texture;
		}
	}
}
