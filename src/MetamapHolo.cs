/*
 * Builds and draws a ring-shaped map of levels for one save location. Layout layers are laid out
 * from the centre outwards, and each ring is split into angular sectors holding one level each.
 * Each non-gate sector gets a node object, and those nodes are linked to each other. A polar
 * vertex/edge graph of the sector outlines is then built and traced into per-level meshes, whose
 * centres become the nodes' world positions. Link quads, markers, objectives, depot items and
 * deathsquads are placed after that. Generate starts the Generate_Async coroutine, which yields at
 * the end of a frame whenever more than 4 ms have passed since the last yield. The coroutine
 * shares layers, vertices, levels, gameObjects and ringRadiusOffset with the helper methods below.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MapGenerator.Locales;

/// <summary>
/// Initialize takes the NodeGroup from this GameObject and gives it the camera and cursor; the
/// coroutine and the selection properties then read that group.
/// </summary>
public class MetamapHolo : MonoBehaviour
{
	/// <summary>
	/// Live squad objects. Each generation destroys and clears them before it spawns new ones or
	/// restores saved ones.
	/// </summary>
	public List<Metamap.Deathsquad> deathsquads = new List<Metamap.Deathsquad>();

	[System.Serializable]
	public class Layer
	{
		public float innerRadius;
		public float outerRadius;
		public int ring;
		public bool isGate;

		public List<Level> levels = new List<Level> ();

		public int count { get { return levels.Count; } }
		/// <summary>
		/// Wraps the index around the ring and returns null when the ring is empty; with 5 levels,
		/// -1 gives 4 and 7 gives 2.
		/// </summary>
		public Level this[int index]
		{ get {
				if(count == 0)
					return null;
				while(index < 0) index += count;
				while(index >= count) index -= count;
				return levels [index];
			}
		}		
	}

	[System.Serializable]
	public class Level
	{
		public float angle;
		public float minAngle;
		public float maxAngle;
		public Vector2 position;
		public NodeItem node;
		public MetamapVertex vertex;
		
		/// <summary>
		/// Keeps the first scattered angle, so sector bounds can be found after angle itself has
		/// been moved to the sector's middle.
		/// </summary>
		public float angle2;
		public float radAngle { get {return angle * Mathf.Deg2Rad; } set {angle = value * Mathf.Rad2Deg; } }
		/// <summary>
		/// Shortest absolute gap between the bounds; for min 350 and max 10 this gives 20.
		/// </summary>
		public float sizeAngle { get { return Mathf.Abs(Mathf.DeltaAngle(minAngle, maxAngle)); } }

		public int ring;
	}

	/// <summary>
	/// Brings any angle into [0, 360) by repeated steps: -30 becomes 330 and 725 becomes 5.
	/// </summary>
	private static float WrapAngle(float angle) {
		while (angle < 0){
			angle += 360; 
		}
		while (angle >= 360) {			
			angle -= 360;
		}
		return angle;
	}

	/// <summary>
	/// Rotates everything so that min lies at 0, then tests whether angle falls in (0, max]. The
	/// start is excluded and the end included. For angle 5, min 350 and max 20: angle becomes 15
	/// and max becomes 30, so the result is true. When min equals max, no angle passes.
	/// </summary>
	private static bool IsBetween(float angle , float min , float max){
		min = WrapAngle (min);
		angle = WrapAngle (angle - min);
		max = WrapAngle (max - min);		
		return (0 < angle && angle <= max);
	}

	/// <summary>
	/// Radial gap for gate rings. When addGapsToRingSize is true, it is added to ringRadiusOffset
	/// for each gate ring passed, which pushes outer rings out. Otherwise CreateMesh trims half a
	/// gap from the sides that face a gate.
	/// </summary>
	public float gateGapSize = 0.1f;
	public bool addGapsToRingSize = true;
	/// <summary>
	/// Half-widths, since each link quad reaches this far to each side of its centre line. The
	/// Disabled values apply to the DisabledLink quads.
	/// </summary>
	public float linkLineWidth = 0.2f;
	public float linkLineWidthDisabled = 0.1f;
	public float gateLinkLineWidth = 0.4f;
	public float gateLinkLineWidthDisabled = 0.3f;
	public Transform cameraTransform;
	public Material nodeMaterial;
	public Material linkMaterial;
	public Material areaMaterial;
	public Material propsMaterial;
	public Material fillerBuildingMaterial;
	public GameObject gateLevelMarker;
	public GameObject depotLevelMarker;
	public GameObject fuelLevelMarker;
	public Metamap.Deathsquad deathsquadPrefab;
	/// <summary>
	/// Initialize makes sure there are exactly four icons, one per player slot, by cloning the
	/// first.
	/// </summary>
	public GameObject[] playerIcons;
	public List<Layer> layers = new List<Layer>();
	/// <summary>
	/// Nodes and link objects created by the last generation; the next generation destroys them
	/// first.
	/// </summary>
	private List<GameObject> gameObjects = new List<GameObject>();
	/// <summary>
	/// The list index equals each node's levelIndex, its slot in group.nodes and its entry in the
	/// location's saved levels, so all three must be appended together.
	/// </summary>
	public List<Metamap.LevelNode> levels = new List<Metamap.LevelNode>();
	/// <summary>
	/// Stays -1 until a generation runs; the save-reading properties below index save locations
	/// with it.
	/// </summary>
	public int generatedLocationID = -1;

	public Transform cursorButton;
	public GameObject cursorButtonImage;
	public NodeGroup group;
	public Transform template;
	public Transform content;

	/// <summary>
	/// Gives null when the group has no earlier selection; otherwise the level at the same index as
	/// the group's node.
	/// </summary>
	public Metamap.LevelNode prevSelectedLevelNode
	{
		get
		{
			if(group.prevSelectedIndex < 0) return null;
			return levels[group.prevSelectedIndex];
		}
	}

	public Metamap.LevelNode selectedLevelNode
	{
		get
		{
			if(group.selectedIndex < 0) return null;
			return levels[group.selectedIndex];
		}
	}

	/// <summary>
	/// Gives null when there is no save, or when the stored index is out of range, for example -1
	/// before any level is done.
	/// </summary>
	public Metamap.LevelNode lastCompletedLevel
	{
		get
		{
			if(Session.current.save == null) return null;
			if(Session.current.save.locations[generatedLocationID].lastCompletedLevel < 0
			|| Session.current.save.locations[generatedLocationID].lastCompletedLevel >= levels.Count) return null;
			return levels[Session.current.save.locations[generatedLocationID].lastCompletedLevel];
		}
	}

	/// <summary>
	/// Reads the save directly with no null check, so it needs a save and a generated location.
	/// </summary>
	public SaveLocationData locationData
	{
		get
		{
			return Session.current.save.locations[generatedLocationID];
		}
	}

	[HideInInspector]
	public MetamapLayoutData layoutData;

	public List<MetamapVertex> vertices = new List<MetamapVertex>();

	/// <summary>
	/// A directed edge. Its constructor sorts it by the radii of its two ends: equal radii make an
	/// arc along a ring (a.forward, b.backward); different radii make a radial edge, with a as the
	/// inner end (a.outer, b.inner).
	/// </summary>
	public class Edge
	{
		public MetamapVertex a,b;

		public bool curved { get { return Mathf.Approximately(a.radius, b.radius); } }
		/// <summary>
		/// For an arc, the length is the angle in radians times the radius, so 90 degrees at radius
		/// 2 gives about 3.14; otherwise it is the straight distance.
		/// </summary>
		public float length { get { if(!curved) return Vector2.Distance(a.position, b.position); return deltaAngle * Mathf.Deg2Rad * a.radius; } }
		public float deltaAngle { get { return Mathf.Abs(Mathf.DeltaAngle(a.angle, b.angle)); } }

		public Edge(){}

		public Edge(MetamapVertex a,MetamapVertex b)
		{
			this.a = a;
			this.b = b;
			if(Mathf.Approximately(a.radius, b.radius))
				a.forward = b.backward = this;
			else
				a.outer = b.inner = this;
		}
	}

	/// <summary>
	/// A point in polar form (degrees, layout units). It has at most one edge in each of the four
	/// directions.
	/// </summary>
	public class MetamapVertex
	{
		public float angle;
		public float radius;

		public float radAngle { get {return angle * Mathf.Deg2Rad; } set {angle = value * Mathf.Rad2Deg; } }

		/// <summary>
		/// Position in layout units, before scaling by unitSize.
		/// </summary>
		public Vector2 position { get { return new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle)) * radius; } }
		public Vector2 Getposition(float radiusOffset) { return new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle)) * (radius + radiusOffset); }

		public Edge forward, backward, inner, outer;
		
		public MetamapVertex forwardVertex { get { return forward != null ? forward.b : null; } }
		public MetamapVertex backwardVertex { get { return backward != null ? backward.a : null; } }
		public MetamapVertex innerVertex { get { return inner != null ? inner.a : null; } }
		public MetamapVertex outerVertex { get { return outer != null ? outer.b : null; } }		

		/// <summary>
		/// Returns the edge that joins this vertex to v, checking forward, backward, inner and
		/// outer in that order. Returns null when v is not a neighbour.
		/// </summary>
		public Edge GetEdge(MetamapVertex v)
		{
			if(forwardVertex == v) return forward;
			if(backwardVertex == v) return backward;
			if(innerVertex == v) return inner;
			if(outerVertex == v) return outer;
			return null;
		}

		public MetamapVertex(){}

		public override string ToString()
		{
			return string.Format("(a:{0},r:{1})",angle,radius);
		}
	}

	/// <summary>
	/// Scale from layout units to world units. The cross-ring link distance (1.3 times this, so 13)
	/// also uses it.
	/// </summary>
	private float unitSize
	{ 
		get { 
				return 10;
			}
	}
	/// <summary>
	/// Extra radius that CreateMesh adds to every vertex. It grows during the level-mesh pass and
	/// is reset to 0 before and after that pass.
	/// </summary>
	private float ringRadiusOffset = 0;

	/// <summary>
	/// Runs only once, because of the initialized flag. If the icon count is not four, it keeps the
	/// first icon and clones it three times, so at least one icon must be assigned.
	/// </summary>
	public void Initialize()
	{
		if(initialized) return;
      
		// The template stays hidden; each clone is turned on when it is created.
		template.gameObject.SetActive(false);

		group = GetComponent<NodeGroup>();
		group.cameraTransform = cameraTransform;
		group.holoCursor = cursorButton;

		if(playerIcons.Length != 4)
		{
			// Make sure there's 4 player icons.
			GameObject[] icons = new GameObject[4];
			icons[0] = playerIcons[0];
			for (int p = 1; p < 4; p++)
			{
				icons[p] = Instantiate<GameObject>(playerIcons[0]);
				icons[p].transform.SetParent(playerIcons[0].transform.parent, false);
			}
			playerIcons = icons;
			// Tells each icon which player slot it shows.
			for (int p = 0; p < 4; p++)
				playerIcons[p].GetComponent<HolomapPlayerIcon>().index = p;
		}

		initialized = true;
	}

    /// <summary>
    /// Static, so one flag is shared by every MetamapHolo.
    /// </summary>
    public static bool isGenerating = false;
	/// <summary>
	/// A generation already running is stopped with StopAllCoroutines, which also stops any other
	/// coroutine on this behaviour. The object is activated first, because Unity cannot start a
	/// coroutine on an inactive GameObject.
	/// </summary>
	public void Generate(int locationID)
	{
		if (isGenerating)
		{
			isGenerating = false;
			StopAllCoroutines();
		}
		isGenerating = true;

		gameObject.SetActive(true);
		StartCoroutine(Generate_Async(locationID));
	}

	public IEnumerator Generate_Async(int locationID)
	{
		// Time budget: each checkpoint below restarts the clock after a yield and yields until the
		// end of the frame once more than maxMSPerFrame has passed.
		var frameStart = System.DateTime.Now;
		bool frameSkip = false;
		float maxMSPerFrame = 4;

		if (frameSkip)
		{
			frameStart = System.DateTime.Now;
			frameSkip = false;
		}
		var currentFrameDuration = System.DateTime.Now - frameStart;
		if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
		{
			frameSkip = true;
			yield return new WaitForEndOfFrame();
		}

		// Removes the previous map's objects and data before the new one is built.
		for (int i = 0; i < gameObjects.Count; i++)
		{
			Destroy(gameObjects[i]);
		}
		gameObjects.Clear();

		levels.Clear();
		vertices.Clear();
		group.Clear();

		generatedLocationID = locationID;

		var save = Session.current.save;

		SaveLocationData locationData = save.locations[locationID];

		// A selectedLevel of -1 marks a location that has never been generated. Such a location
		// gets fresh deathsquads, while others restore their saved ones.
		bool generateNewData = locationData.selectedLevel == -1;

		// Seeds generation from the location's stored seed; RandomUtil.RevertState at the end of
		// the coroutine undoes this.
		RandomUtil.InitState(locationData.seed);

		layers = new List<Layer>();
		layoutData = ChapterDatabase.GetLayoutData(save);

		float radius = 0;
		// Reads the layout layers in reverse, so layers[0] is the centre. Radii build up outwards:
		// sizes 1, gate, 1.5 give 0–1, 1–1 and 1–2.5.
		for(int i = 0;i < layoutData.layers.Count;i++)
		{
			MapLayerInfo layer = layoutData.layers[layoutData.layers.Count - 1 - i];

			float size = layer.isGate ? 0 : layer.size;

			radius += size;
			
			Layer ring = new Layer();
			ring.isGate = layer.isGate;
			ring.ring = layer.ring;
			layers.Add(ring);
			ring.innerRadius = radius - size;
			ring.outerRadius = radius;
			
			float rad = radius - size * 0.5f;
			float circum = 2 * Mathf.PI * rad;

			// The number of levels is the circumference at mid-radius times the densities, divided
			// by the level size. For radius 1.75, densities of 1 and a level size of 2 this is
			// 11.0 / 2, so 5.
			int levelCount = (int)(circum * layer.density * layoutData.globalDensity / layer.levelSize);
			// The centre ring always holds a single level, and every other ring holds at least
			// two.
			if(i == 0)
				levelCount = 1;
			else 
				levelCount = Mathf.Max(levelCount, 2);
			
			// Even spacing in radians, plus a random start inside the first step.
			float turn = Mathf.PI * 2 / levelCount;
			
			float ang = (turn) * UnityEngine.Random.value;

			for(int j = 0; j < levelCount;j++)
			{
				Level level = new Level();
				ring.levels.Add (level);
                level.ring = layer.ring;
				// Non-gate levels move by a random amount in [-0.4, 0.4) of a step; gate levels
				// sit exactly one step ahead. Angles are rounded to whole degrees and are not
				// wrapped here.
				float curAng = ang + turn * ((ring.isGate) ? 1 : ((UnityEngine.Random.value - 0.5f) * (1.0f - 0.2f)));
				level.angle2 = level.angle = Mathf.RoundToInt(curAng * Mathf.Rad2Deg);
				ang += turn;

				if(frameSkip)
				{
					frameStart = System.DateTime.Now;
					frameSkip = false;
				}
				currentFrameDuration = System.DateTime.Now - frameStart;
				if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
				{
					frameSkip = true;
					yield return new WaitForEndOfFrame();
				}
			}
		}		

		// Second pass over the rings: it works out each level's sector and position and creates
		// nodes for levels outside gate rings.
		for(int i = 0;i < layers.Count;i++)
		{
			Layer ring = layers[i];

			NodeItem prevNode = null;

			for(int j = 0; j < ring.count;j++)
			{
				Level level = ring.levels[j];

				// Mid-radius of the ring with ±0.1 of random radial jitter.
				float dist = ring.innerRadius + (ring.outerRadius - ring.innerRadius) * 0.5f + 0.2f * (UnityEngine.Random.value -0.5f);

				// Neighbours wrap around, so the first level's previous neighbour is the last one.
				Level prevLevel = j > 0 ? ring.levels[j-1] : ring.levels[ring.count-1];
				Level nextLevel = j < ring.count-1 ? ring.levels[j+1] : ring.levels[0];

				// Each bound lies halfway to a neighbour. For neighbours at 30 and 210 and a level
				// at 120, min is 75 and max is 165, and angle is recentred to 120. Level j's max
				// matches level j+1's min, so neighbouring sectors share their boundaries.
				level.minAngle = Mathf.RoundToInt(prevLevel.angle2 + Mathf.Abs(Mathf.DeltaAngle(prevLevel.angle2, level.angle2)) * 0.5f);
				level.maxAngle = Mathf.RoundToInt(level.angle2 + Mathf.Abs(Mathf.DeltaAngle(level.angle2, nextLevel.angle2)) * 0.5f );

				level.angle = WrapAngle(level.minAngle + level.sizeAngle * 0.5f);

				// The single centre level sits at the origin.
				if(ring.count == 1 && i == 0)
				{
					level.position = Vector2.zero;
				}
				else
				{
					level.position = new Vector2(Mathf.Cos(level.radAngle),Mathf.Sin(level.radAngle)) * dist;
				}

				// Gate rings get no node, so their levels keep a null node and are only used for
				// placing gate links.
				if(!ring.isGate)
				{
					Transform nodeObject = Instantiate<Transform>(template);
					gameObjects.Add(nodeObject.gameObject);
					nodeObject.gameObject.SetActive(true);
					nodeObject.parent = content;

					NodeItem node = nodeObject.GetComponent<NodeItem>();
					Metamap.LevelNode levelData = node.GetComponent<Metamap.LevelNode>();
					levelData.map = this;
					group.nodes.Add(node);

					// The index is taken before the add, so levelIndex equals the node's place in
					// levels. The saved level list is grown with new entries to cover that index.
					int index = levels.Count;
					levelData.locationID = locationID;
					levelData.levelIndex = index;

					while(locationData.levels.Count <= index)
					{
						locationData.levels.Add(new SaveLevel() {isNew = true});
					}

					levels.Add(levelData);
					levelData.ring = level.ring;
					levelData.layerIndex = i;
					

					// Only new levels get a default type: Core in the centre ring and Normal
					// elsewhere. Saved levels keep their stored type.
					if(levelData.levelData.isNew)
						levelData.levelData.levelType = (i == 0 ? LevelType.Core : LevelType.Normal);

					level.node = node;

					// Chains each node to the one before it in the same ring and closes the loop
					// from the last node to the first. A ring with one level gets no links.
					if(prevNode != null)
					{
						node.Link(prevNode);
						if(j == ring.count - 1)
							node.Link(ring.levels[0].node);
					}
					prevNode = node;
				}

				if(frameSkip)
				{
					frameStart = System.DateTime.Now;
					frameSkip = false;
				}
				currentFrameDuration = System.DateTime.Now - frameStart;
				if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
				{
					frameSkip = true;
					yield return new WaitForEndOfFrame();
				}
			}
			prevNode = null;
		}
        
        // The last node created, in the outermost ring, is the start level, as long as there is
        // more than one level.
        if (levels.Count > 1)
	        levels[levels.Count-1].isStart = true;

		// Builds the outline graph. For each non-gate ring outside the centre it creates inner
		// corner vertices at sector bounds and radial edges up to outer corners. It also splices
		// in the outer vertices of the previous non-gate ring, so that neighbouring rings share
		// their boundary vertices.
		List<MetamapVertex> prevVertices = new List<MetamapVertex>();
		for(int i = 0; i < layers.Count; i++)
		{
			Layer ring = layers[i];

			if(ring.isGate)
				continue;

			List<MetamapVertex> curVertices = new List<MetamapVertex>();

			// The centre ring adds no vertices, so the first ring outside it has no shared inner
			// vertices, and its inner boundary is made of plain arcs.
			if(i > 0)
			{
				MetamapVertex firstV = null;
				MetamapVertex nextV = null;
				for(int j = 0; j < ring.count;j++)
				{
					Level prevLevel = ring.levels[j];

					if(firstV == null)
					{
						// firstV is the first sector's start corner; nextV follows the current
						// boundary vertex along the inner circle.
						firstV = nextV = CreateVertex(ring.innerRadius, prevLevel.minAngle);
					}

					// The last sector closes the circle by ending at firstV rather than at a new
					// vertex.
					MetamapVertex v1 = j == ring.count - 1 ?
									   firstV : 
									   CreateVertex(ring.innerRadius, prevLevel.maxAngle);

					// Each level's vertex is its inner start corner, and mesh tracing starts from
					// it.
					prevLevel.vertex = nextV;

					float startAngle = nextV.angle;

					// A radial edge climbs to a new outer corner at the same angle; these corners
					// are gathered as the next ring's shared vertices.
					new Edge(nextV, CreateVertex(ring.outerRadius, nextV.angle));

					curVertices.Add(nextV.outerVertex);

					List<MetamapVertex> sharedVertices = new List<MetamapVertex>();

					// Takes previous-ring vertices lying in (start, end] of this sector. The k--
					// keeps the loop correct after a removal, and each vertex is taken by one
					// sector at most.
					for(int k = 0; k < prevVertices.Count; k++)
					{
						if(IsBetween(prevVertices[k].angle, startAngle, v1.angle))
						{
							sharedVertices.Add(prevVertices[k]);
							prevVertices.RemoveAt(k--);
						}
					}

					// Orders the shared vertices by angular distance from the sector start, so the
					// chain runs along the circle.
					sharedVertices.Sort((a,b) => {

						if(a.angle == b.angle) return 0;

						float angA = Mathf.Abs(Mathf.DeltaAngle(startAngle,a.angle));
						float angB = Mathf.Abs(Mathf.DeltaAngle(startAngle,b.angle));

						return angA < angB ? -1 : 1;
					});

					for(int k = 0; k < sharedVertices.Count; k++)
					{
						// The first argument is evaluated before the assignment, so each edge
						// joins the old nextV to the shared vertex, which then becomes nextV. The
						// radii are equal, so these are arcs.
						new Edge(nextV, nextV = sharedVertices[k]);
					}

					new Edge(nextV, v1);

					nextV = v1;
				}				
			}

			prevVertices = curVertices;

			// Joins the outermost ring's top corners into a closed loop in level order: with three
			// corners the edges are 0→1, 1→2 and 2→0.
			if(i == layers.Count-1)
			{
				for(int j = 0; j < prevVertices.Count; j++)
				{
					new Edge(prevVertices[j], prevVertices[j < prevVertices.Count-1 ? j+1 : 0]);
				}
			}

			if(frameSkip)
			{
				frameStart = System.DateTime.Now;
				frameSkip = false;
			}
			currentFrameDuration = System.DateTime.Now - frameStart;
			if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
			{
				frameSkip = true;
				yield return new WaitForEndOfFrame();
			}
		}

		// With only one ring, the centre cell becomes a triangle at 0, 120 and 240 degrees on its
		// outer radius.
		if(layers.Count == 1)
		{
			MetamapVertex v0 = CreateVertex(layers[0].outerRadius, 0);
			MetamapVertex v1 = CreateVertex(layers[0].outerRadius, 120);
			MetamapVertex v2 = CreateVertex(layers[0].outerRadius, 240);

			layers[0].levels[0].vertex = v0;

			new Edge(v0, v1);
			new Edge(v1, v2);
			new Edge(v2, v0);
		}
		else
		{
			// Otherwise, vertices closer together than 0.05 are merged.
			MergeVertices();
		}

		// Connect gates on prev ring
		for(int i = 0; i < layers.Count-1; i++)
		{
			Layer ring = layers[i];
			Layer nextRing = layers[i+1];

			// For each gate, finds the nearest level in the ring inside it and links that level to
			// a level in the ring outside. The inner level gets the gate's ring number and becomes
			// a Gate level.
			if(i > 0 && ring.isGate)
			{
				Layer prevRing = layers[i-1];
				foreach(Level gate in ring.levels)
				{
					Level minLevel = null;
					float minDist = 0;
					Level maxLevel = null;

					foreach(Level level in prevRing.levels)
					{
						float dist = Vector2.Distance(gate.position, level.position);
						if(dist < minDist || minLevel == null)
						{
							minDist = dist;
							minLevel = level;
						}
					}

					foreach(Level level in nextRing.levels)
					{
						float dist = Vector2.Distance(minLevel.position, level.position);
						if(dist < minDist || maxLevel == null)
						{
							minDist = dist;
							maxLevel = level;
						}
					}

					minLevel.node.Link(maxLevel.node);
					minLevel.node.GetComponent<Metamap.LevelNode>().ring = ring.ring;
					minLevel.node.node.levelData.levelType = LevelType.Gate;
				}
			}
            

			if(frameSkip)
			{
                frameStart = System.DateTime.Now;
                frameSkip = false;
			}
			currentFrameDuration = System.DateTime.Now - frameStart;
			if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
			{
				frameSkip = true;
				yield return new WaitForEndOfFrame();
			}
		}

		// Level-mesh pass. Each gate ring passed adds its gap to the radius of all later rings.
		ringRadiusOffset = 0;
        
		for(int i = 0; i < layers.Count; i++)
		{
			Layer ring = layers[i];
            
			if(ring.isGate)
			{
				if(addGapsToRingSize == true)
					ringRadiusOffset += gateGapSize;
                
				continue;
			}

			for(int j = 0; j < ring.count; j++)
			{
				if(frameSkip)
				{
					frameStart = System.DateTime.Now;
					frameSkip = false;
				}
				currentFrameDuration = System.DateTime.Now - frameStart;
				if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
				{
					frameSkip = true;
					yield return new WaitForEndOfFrame();
				}

				Level level = ring.levels[j];
				// A level without a vertex gets no outline here; with more than one ring this is
				// the centre, whose shape comes from the fill mesh below.
				if(level.vertex == null) continue;

				// Traces the cell: forward along the inner arc, up the first radial edge, backward
				// along the outer arc, and down the next radial edge. skipFrames blocks a second
				// radial move on the step right after one, so the walk does not go back down the
				// edge it just climbed. It starts one vertex past the start corner, because at
				// that corner the outer edge would be climbed at once. The walk is capped at 100
				// steps and stops on reaching first or a null.
				bool clockWise = true;
				int skipFrames = 0;

				List<MetamapVertex> meshVertices = new List<MetamapVertex>();
				MetamapVertex first = level.vertex.forwardVertex;
				MetamapVertex cur = first;
				meshVertices.Add(cur);

				for(int s = 0; s < 100; s++)
				{
					if(clockWise)
					{
						if(cur.outer != null && skipFrames == 0)
						{
							cur = cur.outerVertex;
							clockWise = false;
							skipFrames = 2;
						}
						else
						{
							cur = cur.forwardVertex;
						}
					}
					else
					{
						if (cur.inner != null && skipFrames == 0)
						{
							cur = cur.innerVertex;
							clockWise = true;
							skipFrames = 2;
						}
						else
						{
							cur = cur.backwardVertex;
						}
					}

					if(skipFrames > 0) skipFrames--;

					if(cur == first || cur == null) break;

					meshVertices.Add(cur);
				}

				// The flags tell CreateMesh whether this level is a gate level and whether the
				// ring before or after is a gate ring, which sets the gap trimming.
				CreateMesh(level.node.node, meshVertices, level.node.node.isGateLevel, i > 0 && layers[i-1].isGate, i < layers.Count-1 && layers[i+1].isGate);
			}
		}

		ringRadiusOffset = 0;

		// Walks backward around the circle that holds vertices[0], the first vertex created,
		// collects the disc around the centre, and gives it to the centre level's node.
		if(vertices.Count == 0)
		{
			Debug.LogWarning("MetamapHolo: Vertices array is empty.");
		}
		else
		{
			//make filling
			List<MetamapVertex> curVertices = new List<MetamapVertex>();

			MetamapVertex first = vertices[0];
			MetamapVertex cur = first;
			curVertices.Add(first);            

			for(int s = 0; s < 100; s++)
			{
				cur = cur.backwardVertex;

				if(cur == first) break;

				curVertices.Add(cur);
			}

			CreateMesh(this.layers[0].levels[0].node.node, curVertices, false, false, false);
		}

		
		// Runs after the meshes because it uses the world positions CreateMesh set. It links
		// levels in neighbouring non-gate rings whose centres lie within 13 world units.
		for(int i = 0; i < layers.Count-1; i++)
		{
			Layer ring = layers[i];
			Layer nextRing = layers[i+1];

			if(ring.isGate || (i > 0 && ring.isGate)) continue;
			if(ring.isGate || nextRing.isGate) continue;

			foreach(Level level in ring.levels)
			{
				foreach(Level level2 in nextRing.levels)
				{
					if(Vector3.Distance(level.node.node.worldPosition,level2.node.node.worldPosition) < unitSize*1.3f)
					{
						level.node.Link(level2.node);
					}

					if(frameSkip)
					{
						frameStart = System.DateTime.Now;
						frameSkip = false;
					}
					currentFrameDuration = System.DateTime.Now - frameStart;
					if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
					{
						frameSkip = true;
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}
		
		MetamapDifficultyData difficultyData = layoutData.difficulties[Session.current.save.difficultyLevel];

		// Each link is reached from both of its ends; CreateLinkObject builds it only once.
		for(int i = 0; i < layers.Count; i++)
		{
			Layer ring = layers[i];
			if(ring.isGate) continue;
			foreach(Level level in ring.levels)
			{
				foreach(NodeItem link in level.node.links)
				{
					CreateLinkObject(level.node, link);
				}

				// if this is a new node, try to generate objectives
				if(!level.node.node.isGateLevel && !level.node.node.isCoreLevel &&
                    !level.node.node.isStart && level.node.node.levelData.isNew)
				{
					if(UnityEngine.Random.value <= difficultyData.fuelLevelFrequency)
					{
						level.node.node.levelData.objectives.Add(new LevelObjective{type = LevelObjectiveType.Fuel});
					}
					else if(UnityEngine.Random.value <= difficultyData.depotLevelFrequency)
					{
						level.node.node.levelData.objectives.Add(new LevelObjective{type = LevelObjectiveType.Depot});
					}
				}

				if(frameSkip)
				{
					frameStart = System.DateTime.Now;
					frameSkip = false;
				}
				currentFrameDuration = System.DateTime.Now - frameStart;
				if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
				{
					frameSkip = true;
					yield return new WaitForEndOfFrame();
				}
			}
		}

		// set selected level in case this is the first time loading the map
		if (locationData.selectedLevel == -1)
		{
			locationData.selectedLevel = levels.Count-1;
		}
		group.selectedIndex = locationData.selectedLevel;
		group.nodes[group.selectedIndex].node.selected = true;
        group.UpdateCursorPosition();

		for(int i = 0; i < layers.Count; i++)
		{
			Layer ring = layers[i];

			for(int j = 0; j < ring.levels.Count; j++)
			{
				// Skips markers for the very last level of the outermost ring, unless the save's
				// location is the last locale in the database. Only the first kind that matches,
				// in the order gate, core, depot, fuel, gets a marker.
				if(i != layers.Count - 1 || j != ring.levels.Count - 1 || Session.current.save.locationID == Singleton<Core>.Instance.locationDatabase.locales.Count - 1)
				{
	                if(layers[i].levels[j].node && layers[i].levels[j].node.node)
	                {
						if(layers[i].levels[j].node.node.isGateLevel)
						{
							if(gateLevelMarker)
							{
								GameObject gateLevelMarkerInstance = Instantiate<GameObject>(gateLevelMarker);
								gateLevelMarkerInstance.transform.position = layers[i].levels[j].node.node.worldPosition;
								gateLevelMarkerInstance.transform.parent = layers[i].levels[j].node.node.transform;
								// The gate marker faces the map's origin.
								gateLevelMarkerInstance.transform.rotation = Quaternion.LookRotation(-layers[i].levels[j].node.node.worldPosition,Vector3.up);
							}
						}
						else if(layers[i].levels[j].node.node.isCoreLevel)
						{
							var prefab = LocaleManager.Instance.CurrentLocation().metamapVotepillarPrefab;
							if(prefab)
							{
								var instance = GameObject.Instantiate(prefab);
								instance.transform.position = layers[i].levels[j].node.node.worldPosition;
								instance.transform.parent = layers[i].levels[j].node.node.transform;
							}
						}
						else if(layers[i].levels[j].node.node.isDepotLevel)
						{
							if(depotLevelMarker)
							{
								// Depot and fuel markers move 3 units sideways from the radial
								// direction, turn to face the origin, and are then turned 90
								// degrees on opposite sides.
								var levelSideways = Vector3.Cross(Vector3.up, layers[i].levels[j].node.node.worldPosition.normalized) * 3;
								GameObject prefabInstance = Instantiate<GameObject>(depotLevelMarker);
								prefabInstance.transform.position = layers[i].levels[j].node.node.worldPosition + levelSideways;
								prefabInstance.transform.parent = layers[i].levels[j].node.node.transform;
								prefabInstance.transform.rotation = Quaternion.LookRotation(-prefabInstance.transform.position, Vector3.up) * Quaternion.Euler(0.0f, -90.0f, 0.0f);
							}
						}
						else if(layers[i].levels[j].node.node.isFuelLevel)
						{
							if(fuelLevelMarker)
							{
								Vector3 levelSideways = Vector3.Cross(Vector3.up, layers[i].levels[j].node.node.worldPosition.normalized) * 3;
								GameObject prefabInstance = Instantiate<GameObject>(fuelLevelMarker);
								prefabInstance.transform.position = layers[i].levels[j].node.node.worldPosition + levelSideways;
								prefabInstance.transform.parent = layers[i].levels[j].node.node.transform;
								prefabInstance.transform.rotation = Quaternion.LookRotation(-prefabInstance.transform.position, Vector3.up) * Quaternion.Euler(0.0f, 90.0f, 0.0f);
							}
						}
					}

					if(frameSkip)
					{
						frameStart = System.DateTime.Now;
						frameSkip = false;
					}
					currentFrameDuration = System.DateTime.Now - frameStart;
					if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
					{
						frameSkip = true;
						yield return new WaitForEndOfFrame();
					}
				}
			}
		}

		// gather depot items for levels that don't have any
		var depotItems = Session.GenerateDepotItemArray();
		int depotItemIndex = 0;
        foreach(var node in levels)
        {
			if(node.levelData.isNew && node.levelData.CountObjectives(LevelObjectiveType.Depot) > 0)
			{
				foreach(var objective in node.levelData.objectives)
				{
					if(objective.type == LevelObjectiveType.Depot)
					{
						// gather all items from linked level depots
						var linkedItems = new List<string>();
						foreach(var link in node.nodeItem.links)
						{
							foreach(var linkedItem in link.node.levelData.GetDepotItems())
							{
								if(!linkedItems.Contains(linkedItem))
									linkedItems.Add(linkedItem);
							}
						}
						
						// find the first non-conflicting item in the depot item list
						int offset = 0;
						for(int i = 0; i < depotItems.Count; i++)
						{
							bool conflict = false;
							foreach(var item in linkedItems)
							{
								if(depotItems[(depotItemIndex+i)%depotItems.Count] == item)
								{
									conflict = true;
									break;
								}
							}

							if(!conflict)
							{
								offset = i;
								break;
							}
						}

						// A new depot objective needs a non-empty depotItems array here, because
						// the index is taken modulo its count.
						var pickedItem = depotItems[(depotItemIndex+offset)%depotItems.Count];
						objective.item = pickedItem;
						depotItemIndex++;
					}

					if(frameSkip)
					{
						frameStart = System.DateTime.Now;
						frameSkip = false;
					}
					currentFrameDuration = System.DateTime.Now - frameStart;
					if (currentFrameDuration.TotalMilliseconds > maxMSPerFrame)
					{
						frameSkip = true;
						yield return new WaitForEndOfFrame();
					}
				}
			}

			// Every level is marked as no longer new, so later loads keep its type and objectives
			// instead of rolling them again.
			node.levelData.isNew = false;
        }

        foreach(var item in deathsquads) 
        {
            Destroy(item.gameObject);   
        }
        deathsquads.Clear();  

		// A fresh location spawns squads from the difficulty data; an existing one rebuilds the
		// squads kept in its save.
		if(generateNewData)
			GenerateStartDeathsquads(difficultyData, layoutData);
		else
			CreateSaveDeathsquads(locationData.deathsquads);

		RandomUtil.RevertState();

		// The scene must contain a LevelMenu to be told that the map is ready.
		FindObjectOfType<LevelMenu>().OnMapGenerated();

		isGenerating = false;
	}

	/// <summary>
	/// Spawns squads spread evenly around one ring, starting from the level in that ring closest to
	/// the current selection, so a selected level must exist.
	/// </summary>
	public void CreateDeathsquad(MetamapDifficultyData.DeathsquadData data)
	{
		var layer = data.spawnLayerIndex;
		var count = data.spawnAmount;

		if(count == 0)
			return;

		// A negative layer counts back from the end: with 5 layers, -1 gives 4, the outermost
		// ring.
		var index = layer < 0 ? layoutData.layers.Count + layer : layer;
		
		var layerLevels = new List<Metamap.LevelNode>();
		foreach(var level in levels)
		{
			if(level.layerIndex == index)
			{
				layerLevels.Add(level);
			}
		}

		if(layerLevels.Count == 0)
			return;
		
		var first = layerLevels[0];
		var selected = selectedLevelNode;
		var closestIndex = 0;
		var minDistance = (first.worldPosition - selected.worldPosition).sqrMagnitude;
		for(int i = 1; i < layerLevels.Count; i++)
		{
			var dist = (layerLevels[i].worldPosition - selected.worldPosition).sqrMagnitude;
			if(dist < minDistance)
			{
				minDistance = dist;
				closestIndex = i;
			}
		}

		// Gap is levels / (count + 1). With 10 levels, 2 squads and the nearest level at 4, the
		// offsets are round(7.33) = 7 and round(10.67) = 11, which CoreUtil.Loop then maps with
		// the level count.
		var levelGap = (float)layerLevels.Count / (1 + count);
		for(int i = 1; i <= count; i++)
		{
			var offset = Mathf.RoundToInt(closestIndex + (levelGap * i));
			var final = CoreUtil.Loop(offset, layerLevels.Count);
			CreateDeathsquad(layerLevels[final].levelIndex);
		}
	}

	/// <summary>
	/// Only squads with no spawn delay appear when the map is first created.
	/// </summary>
	void GenerateStartDeathsquads(MetamapDifficultyData difficultyData, MetamapLayoutData layoutData)
	{		
		for(int i = 0; i < difficultyData.deathsquads.Count; i++)
		{
			if(difficultyData.deathsquads[i].spawnDelay <= 0)
			{
				CreateDeathsquad(difficultyData.deathsquads[i]);
			}
		}
	}

	/// <summary>
	/// Rebuilds objects for saved squads without adding them to the save again.
	/// </summary>
	void CreateSaveDeathsquads(List<SaveDeathsquad> squads)
	{
		foreach(var squad in squads)
		{
			CreateDeathsquadObject(squad);
		}
	}

    /// <summary>
    /// Records the squad in the location's save data before creating its object.
    /// </summary>
    public void CreateDeathsquad(int levelIndex)
	{
		var squad = new SaveDeathsquad { levelIndex = levelIndex };
		locationData.deathsquads.Add(squad);

		CreateDeathsquadObject(squad);
	}

	/// <summary>
	/// Places the squad at its level node's world position and keeps that world position when it is
	/// parented under content.
	/// </summary>
	void CreateDeathsquadObject(SaveDeathsquad saveSquad)
	{
        Metamap.Deathsquad squad = Instantiate<Metamap.Deathsquad>(deathsquadPrefab);
        deathsquads.Add(squad);

        squad.holoMap = this;
		squad.saveDeathsquad = saveSquad;
		squad.transform.SetParent(content, true);
		squad.transform.position = levels[squad.levelIndex].worldPosition;
	}

	public void UpdateDeathsquadPosition(Metamap.Deathsquad squad)
	{
		squad.transform.position = levels[squad.levelIndex].worldPosition;
	}
    
	/// <summary>
	/// Places the active players' icons around the last completed level, or around the selected one
	/// when none is done. Slots 0–3 get offsets (-2,1,0), (0,1,2), (2,1,0) and (0,1,-2). Inactive
	/// slots are hidden. Needs the four icons that Initialize ensures.
	/// </summary>
	public void UpdatePlayerIcons()
	{
		Metamap.LevelNode levelNode = lastCompletedLevel ?? selectedLevelNode;

		for (int p = 0; p < 4; p++)
		{
			if (PlayersManager.IsSlotActive(p) && levelNode != null)
			{
				playerIcons[p].transform.position = levelNode.worldPosition
							  + new Vector3(p == 2 ? 2 : p == 0 ? -2 : 0, 1,p == 3 ? -2 : p == 1 ? 2 : 0);
				playerIcons[p].gameObject.SetActive(true);
				playerIcons[p].GetComponent<HolomapPlayerIcon>().UpdateModel();
				playerIcons[p].transform.rotation = Quaternion.LookRotation(levelNode.worldPosition, Vector3.up);
			}
			else
			{
				playerIcons[p].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each new vertex is added to vertices; the fill pass depends on the first one being on the
	/// innermost circle.
	/// </summary>
	MetamapVertex CreateVertex(float radius = 0 ,float angle = 0)
	{
		MetamapVertex v = new MetamapVertex();
		v.radius = radius;
		v.angle = angle;
		vertices.Add(v);
		return v;
	}

	/// <summary>
	/// Merges any vertex lying within 0.05 of its forward or backward neighbour into that
	/// neighbour. After each merge, i-- makes the loop check the same slot again. Vertices that
	/// lack either angular edge are skipped with a warning.
	/// </summary>
	void MergeVertices() 
	{
		for(int i = 0; i < vertices.Count; i++)
		{
			if(vertices[i].forwardVertex == null || vertices[i].backwardVertex == null)
			{
				Debug.LogWarning("Nulls in vertices");
				continue;
			}
			if(Vector2.Distance(vertices[i].position, vertices[i].forwardVertex.position) < 0.05f)
			{
				MergeVertices(vertices[i], vertices[i].forwardVertex);
				i--;
				continue;
			}
			if(Vector2.Distance(vertices[i].position, vertices[i].backwardVertex.position) < 0.05f)
			{
				MergeVertices(vertices[i].backwardVertex, vertices[i]);
				i--;
				continue;
			}
		}
	}

	/// <summary>
	/// Removes o and moves everything it held onto n: level references, radial edges, and the
	/// angular edge on o's far side when the two were neighbours. For a chain p→o→n, the edge p→o
	/// becomes p→n.
	/// </summary>
	void MergeVertices(MetamapVertex o, MetamapVertex n) 
	{
		vertices.Remove(o);

		foreach(var ring in layers)
		{
			foreach(var level in ring.levels)
			{
				if(level.vertex == o)
				{
					level.vertex = n;
					break;
				}
			}
		}

		if(o.inner != null)
		{
			o.inner.b = n;
			n.inner = o.inner;
		}
		if(o.outer != null)
		{
			o.outer.a = n;
			n.outer = o.outer;
		}
		if(n.forwardVertex == o)
		{
			n.forward = o.forward;
			n.forward.a = n;
		}
		if(n.backwardVertex == o)
		{
			n.backward = o.backward;
			n.backward.b = n;
		}
	}
	/// <summary>
	/// Needs at least three vertices. It turns the outline into a flat fan mesh, a side-wall box
	/// and, for non-core levels, scattered buildings. It also sets the node's world position to the
	/// outline's centre.
	/// </summary>
	void CreateMesh(Metamap.LevelNode node, List<MetamapVertex> vertexList,bool isGateLevel,bool isPrevLayerGate, bool isNextLayerGate) 
	{
		if(vertexList.Count <= 2) return;

		GameObject meshObj = new GameObject("Base mesh");

		MeshGenerator.ProceduralMesh mesh = meshObj.AddComponent<MeshGenerator.ProceduralMesh>();
		mesh.material = areaMaterial;
		mesh.forceLocalSpace = true;

		mesh.BeginEditMesh();
		List<Vector2> points = new List<Vector2>(vertexList.Count * 2);        

		float minRadius = vertexList[0].radius;
			
		for(int i = 1; i < vertexList.Count; i++)
		{
			minRadius = Mathf.Min(minRadius, vertexList[i].radius);
		}

		for(int i = 0; i < vertexList.Count; i++)
		{
			float offset = 0;
			if(!addGapsToRingSize)
			{
				// Gap trimming without addGapsToRingSize: next to a previous gate ring, innermost
				// vertices move out by half a gap; next to a following gate ring, outer vertices
				// move in by half a gap. With a gap of 0.1 and a previous gate, the inner side
				// moves out 0.05 and the outer side stays put.
				offset = !(isPrevLayerGate || isNextLayerGate) ? 0 : (vertexList[i].radius == minRadius ? gateGapSize : -gateGapSize)*0.5f;
				if(isNextLayerGate && vertexList[i].radius == minRadius) offset = 0;
				if(isPrevLayerGate && vertexList[i].radius != minRadius) offset = 0;
			}

			offset += ringRadiusOffset;

			points.Add(vertexList[i].Getposition(offset) * unitSize);

			MetamapVertex next = i == vertexList.Count-1 ? vertexList[0] : vertexList[i+1];

			Edge e = vertexList[i].GetEdge(next);

			if(e != null && e.curved)
			{
				// Arcs are split into points about 0.1 layout units apart. A 90-degree arc at
				// radius 2 gets 31 extra points, spaced 90/32 ≈ 2.8 degrees apart, all using the
				// start vertex's offset.
				int steps = (int)(e.length / 0.1f);
				float step = Mathf.DeltaAngle(vertexList[i].angle, next.angle) / (steps + 1);

				for(int j = 0; j < steps; j++)
				{
					float rad = (vertexList[i].angle + (step * (j+1))) * Mathf.Deg2Rad;
					points.Add(new Vector2(Mathf.Cos(rad),Mathf.Sin(rad)) * (vertexList[i].radius + offset)  * unitSize);
				}
			}
		}
		
		// The centre is the average of all outline points, including the extra arc points.
		Vector2 center = Vector2.zero;
		for(int j = 0; j < points.Count; j++) center += points[j];
		center /= points.Count;

		node.worldPosition = new Vector3(center.x,0,center.y);
		meshObj.transform.position = node.worldPosition;
		// The hover camera position is 10 units above the centre.
		node.holoViewCameraPosition = new Vector3(center.x,10,center.y);
		// generate top and bottom mesh
		int v0 = mesh.AddVertex(new Vector3(0, 0, 0), Vector3.zero, Vector2.zero, Color.white);
		// One fan triangle per outline edge, from the centre to both edge ends, with vertices
		// given relative to the centre.
		for (int j = 0; j < points.Count; j++)
		{
			int w = (j + 1) % points.Count;
			int v1 = mesh.AddVertex(new Vector3(points[j].x- center.x, 0, points[j].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			int v2 = mesh.AddVertex(new Vector3(points[w].x- center.x, 0, points[w].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			mesh.AddTriangles(new int[] { v0, v1, v2 });
		}

		float scale = 1;

		mesh.scale = new Vector3(scale,scale,scale);
		mesh.EndEditMesh();
		mesh.gameObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");

		mesh.transform.position = node.worldPosition * (1 - scale);

		node.baseMesh = mesh;
		mesh.transform.parent = node.transform;

		GameObject fillerObj = new GameObject("Fill mesh");        
		
		mesh = fillerObj.AddComponent<MeshGenerator.ProceduralMesh>();
		mesh.material = areaMaterial;
		mesh.forceLocalSpace = true;

		mesh.BeginEditMesh();
		fillerObj.transform.position = node.worldPosition;
		v0 = mesh.AddVertex(new Vector3(0, 0, 0), Vector3.zero, Vector2.zero, Color.white);
		for (int j = 0; j < points.Count; j++)
		{
			int w = (j + 1) % points.Count;
			mesh.AddVertex(new Vector3(points[j].x - center.x, 0, points[j].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			mesh.AddVertex(new Vector3(points[w].x - center.x, 0, points[w].y - center.y), Vector3.zero, Vector2.zero, Color.white);
		}
		mesh.scale = new Vector3(scale,scale,scale);
		mesh.EndEditMesh();
		mesh.gameObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");

		mesh.transform.position = node.worldPosition* (1 - scale) + Vector3.up * 0.1f;

		node.fillerMesh = mesh;
		mesh.transform.parent = node.transform;

		GameObject edgeObj = new GameObject("Holo Box");
		mesh = edgeObj.AddComponent<MeshGenerator.ProceduralMesh>();
		mesh.material = propsMaterial;
		mesh.forceLocalSpace = true;

		mesh.BeginEditMesh();
		edgeObj.transform.position = node.worldPosition;
		float depth = 3;
		v0 = mesh.AddVertex(new Vector3(0, depth, 0), Vector3.zero, Vector2.zero, Color.white);
		// Each outline edge adds a wall quad from the ground up to the box depth.
		for (int j = 0; j < points.Count; j++)
		{
			int w = (j + 1) % points.Count;

			int v1 = mesh.AddVertex(new Vector3(points[j].x - center.x, 0, points[j].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			int v2 = mesh.AddVertex(new Vector3(points[w].x - center.x, 0, points[w].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			int v3 = mesh.AddVertex(new Vector3(points[w].x - center.x, depth, points[w].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			int v4 = mesh.AddVertex(new Vector3(points[j].x - center.x, depth, points[j].y - center.y), Vector3.zero, Vector2.zero, Color.white);
			mesh.AddTriangles(new int[] { v1, v2, v3, v1, v3, v4});
		}

		scale = 1;
		mesh.scale = new Vector3(scale,scale,scale);
		mesh.EndEditMesh();
		mesh.gameObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");

		mesh.transform.position = node.worldPosition * (1 - scale) + Vector3.up * 0.1f;

		node.fillerMesh = mesh;
		mesh.transform.parent = node.transform;

		node.edgeMesh = mesh;

		// These are raw vertex angles in degrees; the buildings' spread is taken from their range.
		float minAngle = float.MaxValue, maxAngle = float.MinValue;
		for(int j = 0; j < vertexList.Count; j++)
		{
			minAngle = Mathf.Min(minAngle, vertexList[j].angle);
			maxAngle = Mathf.Max(maxAngle, vertexList[j].angle);
		}

		int bounds = 8; // amount of buildings to spawn on the sides of the node
		if(!node.isCoreLevel)
		{
			for(int b = 0; b < bounds; b++)
			{
				// Each building goes at the node's polar angle, plus up to the cell's angular
				// range either way, and at its distance ±2.5 world units.
				Vector3 randPos = node.worldPosition;
				float randAngle = Mathf.Atan2(node.worldPosition.z, node.worldPosition.x);
				randAngle += UnityEngine.Random.Range(-(maxAngle-minAngle), maxAngle-minAngle) * Mathf.Deg2Rad;
				randPos = new Vector3(Mathf.Cos(randAngle), 0, Mathf.Sin(randAngle)) * (randPos.magnitude + UnityEngine.Random.Range(-0.25f,0.25f)*unitSize);
				
				GameObject holoBuilding = new GameObject("Holo Building");
				holoBuilding.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");
				mesh = holoBuilding.AddComponent<MeshGenerator.ProceduralMesh>();
				mesh.material = fillerBuildingMaterial;
				mesh.forceLocalSpace = true;

				mesh.BeginEditMesh();

				float buildingHeight = UnityEngine.Random.Range(1,2);

				// Stacked trim bands, one every 0.4 up the sides, each pulled 5% in towards the
				// building's axis.
				for(float j = 0.25f; j < buildingHeight; j += 0.4f)
				{
					float d = 0.05f;
					for(int k = 0; k < 4; k++)
					{
						Quaternion rot = Quaternion.LookRotation(new Vector3(k == 1 ? -1 : k == 0 ? 1 : 0, 0, k == 3 ? -1 : k == 2 ? 1 : 0),Vector3.up);

						int v1 = mesh.AddVertex(rot * new Vector3(-1, j, -1));
						int v2 = mesh.AddVertex(rot * new Vector3(-1, j, 1));
						int v3 = mesh.AddVertex(rot * new Vector3(-1, j, 1) + (Vector3.zero - (rot * new Vector3(-1, j, 1)))*d);
						int v4 = mesh.AddVertex(rot * new Vector3(-1, j, -1) + (Vector3.zero - (rot * new Vector3(-1, j, -1)))*d);
						mesh.AddTriangles(new int[] { v1, v2, v3, v1, v3, v4});
					}
				}

				for(int k = 0; k < 4; k++)
				{
					Quaternion rot = Quaternion.LookRotation(new Vector3(k == 1 ? -1 : k == 0 ? 1 : 0, 0, k == 3 ? -1 : k == 2 ? 1 : 0),Vector3.up);
					int v1 = mesh.AddVertex(rot * new Vector3(-1, 0, -1));
					int v2 = mesh.AddVertex(rot * new Vector3(1, 0, -1));
					int v3 = mesh.AddVertex(rot * new Vector3(1, buildingHeight, -1));
					int v4 = mesh.AddVertex(rot * new Vector3(-1, buildingHeight, -1));
					mesh.AddTriangles(new int[] { v1, v2, v3, v1, v3, v4});
				}

				int v2a = mesh.AddVertex(new Vector3(-1, buildingHeight, -1));
				int v2b = mesh.AddVertex(new Vector3(-1, buildingHeight, 1));
				int v2c = mesh.AddVertex(new Vector3(1, buildingHeight, 1));
				int v2d = mesh.AddVertex(new Vector3(1, buildingHeight,-1));
				mesh.AddTriangles(new int[] { v2a, v2b, v2c, v2a, v2c, v2d });

				// Random footprint of 0.2–1 on x and z; the building then faces the origin.
				mesh.scale = new Vector3(UnityEngine.Random.Range(0.2f,1), 1, UnityEngine.Random.Range(0.2f,1));
				mesh.EndEditMesh();
					
				holoBuilding.transform.rotation = Quaternion.LookRotation(-randPos, Vector3.up);
				holoBuilding.transform.parent = node.transform;
				holoBuilding.transform.position = randPos;
           
				node.buildings.Add(mesh);
			}
		}
	}

	/// <summary>
	/// Unlocks the last completed level (or the last level if none is done), every node linked to
	/// it, or all nodes when Core.unlockAll is set. All others are locked. Relies on group.nodes
	/// being in the same order as levels.
	/// </summary>
	public void ColorNodes()
	{
		NodeItem latest = lastCompletedLevel ? lastCompletedLevel.GetComponent<NodeItem>() : null;

		for (int i = 0; i < levels.Count; i++)
		{
			NodeItem node = group.nodes[i];

			if (locationData.lastCompletedLevel == i || (lastCompletedLevel == null && i == levels.Count-1))
			{
				node.locked = false;
			}
			else if (Core.unlockAll || node.IsLinkedTo(latest))
			{
				node.locked = false;
			}
			else
			{
				node.locked = true;
			}
		}
	}

	void CreateLinkObject(NodeItem a, NodeItem b)
	{
		Metamap.LevelNode aLevelData = a.GetComponent<Metamap.LevelNode>();
		Metamap.LevelNode bLevelData = b.GetComponent<Metamap.LevelNode>();

		// The link is drawn at gate width when the end with the lower layer index is a gate level;
		// a link within one layer never is.
		bool isGate = 
			aLevelData.layerIndex < bLevelData.layerIndex ? aLevelData.isGateLevel :
			aLevelData.layerIndex > bLevelData.layerIndex ? bLevelData.isGateLevel : false;

		int linkCacheIndex = 0;

		// Finds b's slot in a's links (0 if it is not there). A slot that already holds an object
		// means this pair has been built already, from b's side.
		for (int i = 0; i < a.links.Count; i++)
		{
			if (a.links[i] == b)
			{
				linkCacheIndex = i;
				break;
			}
		}

		if (null != a.linkObjs[linkCacheIndex]) {
            return;
        }

		GameObject linkObject = new GameObject("Link");
		gameObjects.Add(linkObject);
        a.linkObjs[linkCacheIndex] = linkObject;
        for (int j = 0; j < b.links.Count; j++) {
            if (b.links[j] == a) {
                b.linkObjs[j] = linkObject;
                break;
            }
        }

        linkObject.transform.SetParent(content, false);

		Vector3 dir = a.node.worldPosition - b.node.worldPosition;
		float ringGap = unitSize * 0.2f;
		float lineWidth = isGate ? gateLinkLineWidth : linkLineWidth;
		
		MeshGenerator.ProceduralMesh mesh = linkObject.AddComponent<MeshGenerator.ProceduralMesh>();
		mesh.material = linkMaterial;
		mesh.forceLocalSpace = true;

		mesh.BeginEditMesh();
		Vector3 p1 = a.node.worldPosition;
		Vector3 p2 = b.node.worldPosition;
		Vector3 sideways = Vector3.Cross(dir.normalized, Vector3.up).normalized * lineWidth;

		// The quad runs from 2 world units inside a to 2 inside b, because dir points from b to a.
		// Its width is twice lineWidth.
		int v1 = mesh.AddVertex(p1 - dir.normalized * ringGap + sideways, Vector3.zero, Vector2.zero, layoutData.completedColor.areaColor);
		int v2 = mesh.AddVertex(p1 - dir.normalized * ringGap - sideways, Vector3.zero, Vector2.zero, layoutData.completedColor.areaColor);
		int v3 = mesh.AddVertex(p2 + dir.normalized * ringGap - sideways, Vector3.zero, Vector2.zero, layoutData.completedColor.areaColor);
		int v4 = mesh.AddVertex(p2 + dir.normalized * ringGap + sideways, Vector3.zero, Vector2.zero, layoutData.completedColor.areaColor);
		mesh.AddTriangles(new int[] { v1, v2, v3, v1, v3, v4});

		mesh.EndEditMesh();
		mesh.gameObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");

		Metamap.MetamapHoloLink link = mesh.gameObject.AddComponent<Metamap.MetamapHoloLink>();
		link.a = a.node;
		link.b = b.node;

		a.node.linkMeshes.Add(mesh);
		b.node.linkMeshes.Add(mesh);

		// The DisabledLink quad uses the disabled widths and selectedColor and replaces the first
		// quad in both link slots. The MetamapHoloLink component holds both.
		linkObject = new GameObject("DisabledLink");
		gameObjects.Add(linkObject);
		a.linkObjs[linkCacheIndex] = linkObject;
		for(int i = 0; i < b.links.Count; i++)
		{
			if(b.links[i] == a)
			{
				b.linkObjs[i] = linkObject;
				break;
			}
		}
		
		linkObject.transform.SetParent(content, false);

		dir = a.node.worldPosition - b.node.worldPosition;
		ringGap = unitSize * 0.2f;
		lineWidth = isGate ? gateLinkLineWidthDisabled : linkLineWidthDisabled;
		
		mesh = linkObject.AddComponent<MeshGenerator.ProceduralMesh>();
		mesh.material = linkMaterial;
		mesh.forceLocalSpace = true;

		mesh.BeginEditMesh();
		p1 = a.node.worldPosition;
		p2 = b.node.worldPosition;
		sideways = Vector3.Cross(dir.normalized, Vector3.up).normalized * lineWidth;

		Color c = layoutData.selectedColor.areaColor;

		v1 = mesh.AddVertex(p1 - dir.normalized * ringGap + sideways, Vector3.zero, Vector2.zero, c);
		v2 = mesh.AddVertex(p1 - dir.normalized * ringGap - sideways, Vector3.zero, Vector2.zero, c);
		v3 = mesh.AddVertex(p2 + dir.normalized * ringGap - sideways, Vector3.zero, Vector2.zero, c);
		v4 = mesh.AddVertex(p2 + dir.normalized * ringGap + sideways, Vector3.zero, Vector2.zero, c);
		mesh.AddTriangles(new int[] { v1, v2, v3, v1, v3, v4});

		mesh.EndEditMesh();
		mesh.gameObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");
		
		link.disabledMesh = mesh;
        
        int complexity = 36;
        int radius = 2;
        float linewidth = 0.1f;
		
		// Both ends get their marker rings, which are built once per node.
		CreateRingMesh(a.node, complexity, radius, linewidth);
        CreateRingMesh(b.node, complexity, radius, linewidth);
	}

	/// <summary>
	/// Builds a node's two flat rings once: an annulus from radius - linewidth to radius +
	/// linewidth. Vertex 2i is on the outer edge and 2i+1 on the inner edge, with two triangles per
	/// segment. With 36, 2 and 0.1 that means 10-degree segments from 1.9 to 2.1.
	/// </summary>
	void CreateRingMesh(Metamap.LevelNode node, int complexity = 18, int radius = 4, float linewidth = 0.25f)
	{
        if(!node.ringMesh)
        {
            GameObject ringObject = new GameObject("Link ring");
            ringObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");
            MeshGenerator.ProceduralMesh mesh = ringObject.AddComponent<MeshGenerator.ProceduralMesh>();
            mesh.material = linkMaterial;
            mesh.forceLocalSpace = true;

            mesh.BeginEditMesh();

            for(int i = 0;i < complexity; i++)
            {
                var p = new Vector3(Mathf.Cos(i * (360f / complexity) * Mathf.Deg2Rad) * (radius + linewidth), 0, Mathf.Sin(i * (360f / complexity) * Mathf.Deg2Rad) * (radius + linewidth));
                mesh.AddVertex(p, Vector3.up, Vector2.zero, layoutData.normalColor.areaColor);

                p = new Vector3(Mathf.Cos(i * (360f / complexity) * Mathf.Deg2Rad) * (radius - linewidth), 0, Mathf.Sin(i * (360f / complexity) * Mathf.Deg2Rad) * (radius - linewidth));
                mesh.AddVertex(p, Vector3.up, Vector2.zero, layoutData.normalColor.areaColor);
            }

            for(int i = 0;i < complexity; i++)
            {
                var j = (i + 1) % complexity;
                mesh.AddTriangles(new int[]{j * 2, i * 2, i * 2 + 1});
                mesh.AddTriangles(new int[]{j * 2, i * 2 + 1, j * 2 + 1});
            }
            
            mesh.EndEditMesh();
            ringObject.transform.parent = node.transform;
            ringObject.transform.position = node.worldPosition;
            
            node.ringMesh = mesh;

            
            // Second copy in white, stored as the disabled ring.
            ringObject = new GameObject("Link ring");
            ringObject.layer = UnityEngine.LayerMask.NameToLayer("HoloMap");
            mesh = ringObject.AddComponent<MeshGenerator.ProceduralMesh>();
            mesh.material = linkMaterial;
            mesh.forceLocalSpace = true;

            mesh.BeginEditMesh();
            for(int i = 0;i < complexity; i++)
            {
                var p =new Vector3(Mathf.Cos(i * (360f / complexity) * Mathf.Deg2Rad) * (radius + linewidth), 0, Mathf.Sin(i * (360f / complexity) * Mathf.Deg2Rad) * (radius + linewidth));
                mesh.AddVertex(p, Vector3.up, Vector2.zero, Color.white);

                p = new Vector3(Mathf.Cos(i * (360f / complexity) * Mathf.Deg2Rad) * (radius - linewidth), 0, Mathf.Sin(i * (360f / complexity) * Mathf.Deg2Rad) * (radius - linewidth));
                mesh.AddVertex(p, Vector3.up, Vector2.zero, Color.white);
            }

            for(int i = 0;i < complexity; i++)
            {
                var j = (i + 1) % complexity;
                mesh.AddTriangles(new int[]{j * 2, i * 2, i * 2 + 1});
                mesh.AddTriangles(new int[]{j * 2, i * 2 + 1, j * 2 + 1});
            }
            
            mesh.EndEditMesh();
            ringObject.transform.parent = node.transform;
            ringObject.transform.position = node.worldPosition;
            
            node.disabledRingMesh = mesh;
        }
    }

	/// <summary>
	/// Set by Initialize so that later calls return at once.
	/// </summary>
	bool initialized;
}
