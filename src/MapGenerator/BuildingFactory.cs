/*
 * Builds procedural meshes for city buildings: recessed door, window and storefront openings,
 * arches with optional trim and supports, trim pylons, sun shades, story trims, and roofs with
 * randomly placed roof props. Each builder creates a new GameObject, adds a ProceduralMesh,
 * assigns a material, and appends vertices and triangles between BeginEditMesh and EndEditMesh.
 * The AddQuad and AddCube helpers append geometry to whichever mesh is currently open. Opening
 * builders also attach a stencil-mask quad from CreateStencilMask, sized to the hole.
 * BuildWindowSlot composes the others, parenting arcs and pylons under its decoration child, and
 * glass colours come from WindowColor.
 */
using BuildingZone = MapGenerator.CityGenerator.BuildingZone;
using MeshGenerator;
using UnityEngine;

namespace MapGenerator
{
	/// <summary>
	/// Every builder is static and returns a freshly created object. The only per-class state is
	/// _randomAlpha, which is read through the instance method RandomAlpha.
	/// </summary>
	public class BuildingFactory
	{
		/// <summary>
		/// Holds the value that RandomAlpha will return on its next call. Because it is static,
		/// every instance shares it. It starts at the float default of 0, so the first call returns
		/// 0.
		/// </summary>
		private static float _randomAlpha;

		/// <summary>
		/// Makes a single quad of size width by height, centred on the local origin in the XY plane
		/// and facing +Z, using the shared stencil material from the Core singleton. Callers that
		/// want it to cover an opening rising from the ground lift it by height/2.
		/// </summary>
		public static GameObject CreateStencilMask(float width, float height)
		{
			GameObject gameObject = new GameObject("Stencil Mask");
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = Singleton<Core>.Instance.buildingStencilMaterial;
			proceduralMesh.BeginEditMesh();
			// The vertices go top-left, top-right, bottom-right, bottom-left. The literal indices
			// 0 to 3 used by AddTriangles below assume these are the first four vertices of this
			// new mesh.
			proceduralMesh.AddVertex(new Vector3(width * -0.5f, height * 0.5f, 0f), new Vector3(0f, 0f, 1f), Vector2.zero, Color.white);
			proceduralMesh.AddVertex(new Vector3(width * 0.5f, height * 0.5f, 0f), new Vector3(0f, 0f, 1f), Vector2.zero, Color.white);
			proceduralMesh.AddVertex(new Vector3(width * 0.5f, height * -0.5f, 0f), new Vector3(0f, 0f, 1f), Vector2.zero, Color.white);
			proceduralMesh.AddVertex(new Vector3(width * -0.5f, height * -0.5f, 0f), new Vector3(0f, 0f, 1f), Vector2.zero, Color.white);
			proceduralMesh.AddTriangles(0, 3, 2, 0, 2, 1);
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Builds an open-ended prism (no caps) standing on the local origin and rising along +Y.
		/// Its cross-section is a regular polygon of `complexity` sides with the given radius.
		/// Vertex colours blend from bottomColor at the base to topColor at the top.
		/// </summary>
		private static GameObject BuildTube(float radius, float height, Material mat, Color bottomColor, Color topColor, int complexity = 4)
		{
			GameObject gameObject = new GameObject();
			// The side count is forced into 4..8, so a request for 3 sides gives a square tube and
			// one for 12 gives an octagon.
			complexity = Mathf.Clamp(complexity, 4, 8);
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = mat;
			proceduralMesh.BeginEditMesh();
			for (int i = 0; i < complexity; i++)
			{
				// Corner i lies at angle i*360/complexity degrees around Y. With complexity 4 the
				// corners sit at 0, 90, 180 and 270 degrees on the XZ circle. The top vertex
				// shares the same XZ position and is raised by height.
				Vector3 bottomPosition = new Vector3(Mathf.Cos((float)i * 360f / (float)complexity * Mathf.Deg2Rad) * radius, 0f, Mathf.Sin((float)i * 360f / (float)complexity * Mathf.Deg2Rad) * radius);
				Vector3 position = new Vector3(Mathf.Cos((float)i * 360f / (float)complexity * Mathf.Deg2Rad) * radius, height, Mathf.Sin((float)i * 360f / (float)complexity * Mathf.Deg2Rad) * radius);
				// Each pass adds exactly two vertices, so the bottom vertex of corner i has index
				// 2i and the top vertex has 2i+1. U runs i/complexity around the tube; V is 1 at
				// the bottom and 0 at the top. The unnormalised bottom position is passed as the
				// normal for both vertices.
				proceduralMesh.AddVertex(bottomPosition, bottomPosition, new Vector2((float)i / (float)complexity, 1f), bottomColor);
				proceduralMesh.AddVertex(position, bottomPosition, new Vector2((float)i / (float)complexity, 0f), topColor);
				// The two triangles join corner i to corner i+1. The modulo wraps the last corner
				// back to corner 0, closing the ring. These triangles point at vertices that are
				// only added on the next pass, which works because nothing is built until
				// EndEditMesh.
				proceduralMesh.AddTriangles(i * 2, i * 2 + 1, (i + 1) % complexity * 2 + 1);
				proceduralMesh.AddTriangles(i * 2, (i + 1) % complexity * 2 + 1, (i + 1) % complexity * 2);
			}
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Builds an arched opening whose base is on the local origin. The result has up to three
		/// parts: a wall fill between the arch curve and the top corners, with a recessed soffit
		/// and side jambs on the root mesh; an optional separate "Arc Trim" child mesh, with
		/// optional vertical supports; and an optional gateway grille. It returns the root's
		/// ProceduralMesh component rather than its GameObject.
		/// </summary>
		public static ProceduralMesh BuildArc(float width, float height, float faceHeight, float depth, Vector3 normal, Color wallColor, Color trimColor, Vector4 tangent, Material wallBaseMaterial, Material arcTrimMaterial, float trimSize = 0f, int complexity = 8, float texXScale = 0.33f, float texYScale = 0.33f, float arcHeightRatio = 0.5f, bool buildSupports = true, bool trimOnly = false, bool isGateway = false)
		{
			// After clamping to 3..7, odd values are bumped up, so the segment count is always
			// even: 3 or 4 gives 4, 5 or 6 gives 6, and 7 gives 8. An even count lets the fill
			// loop split the segments evenly between the left and right top corners.
			complexity = Mathf.Clamp(complexity, 3, 7);
			GameObject gameObject = new GameObject("BuildingFactory_Arc");
			GameObject gameObject2 = CreateStencilMask(width, height);
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = new Vector3(0f, height * 0.5f, 0f);
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			if (complexity % 2 != 0)
			{
				complexity++;
			}
			// The arch springs from both sides at height*arcHeightRatio and is drawn as a Bezier
			// curve, using the two top corners as its inner control points. With width 2, height 2
			// and ratio 0.5, the springs are (-1,1,0) and (1,1,0), and the controls are (-1,2,0)
			// and (1,2,0).
			Vector3 leftSpring = new Vector3(width * -0.5f, height * arcHeightRatio, 0f);
			Vector3 rightSpring = new Vector3(width * 0.5f, height * arcHeightRatio, 0f);
			Vector3 topLeft = new Vector3(width * -0.5f, height, 0f);
			Vector3 topRight = new Vector3(width * 0.5f, height, 0f);
			// `color` is the wall colour darkened 85% toward black and is used at the back edge of
			// recessed faces. `color2` is half again darker and is used on the trim's inner
			// underside.
			Color color = Color.Lerp(wallColor, Color.black, 0.85f);
			Color color2 = Color.Lerp(color, Color.black, 0.5f);
			int[] array = new int[3];
			// When trimOnly is set, the root mesh gets no material and no geometry. Only the trim
			// child (if trimSize > 0) is produced, which is how BuildWindowSlot layers an extra
			// trim ring over an existing arch.
			if (!trimOnly)
			{
				proceduralMesh.material = wallBaseMaterial;
				proceduralMesh.BeginEditMesh();
				for (int i = 0; i < complexity; i++)
				{
					float t = (float)i / (float)complexity;
					float t2 = (float)(i + 1) / (float)complexity;
					Vector3 point = Bezier.GetPoint(leftSpring, topLeft, topRight, rightSpring, t);
					Vector3 point2 = Bezier.GetPoint(leftSpring, topLeft, topRight, rightSpring, t2);
					// Segments in the left half fan out from the top-left corner and those in the
					// right half from the top-right corner, filling the spandrels above the curve.
					// With 6 segments, i = 0..2 use the left corner and i = 3..5 use the right.
					if (i < complexity / 2)
					{
						array = new int[3]
						{
							proceduralMesh.AddVertex(new Vector3(-0.5f * width, height, 0f), normal, texXScale, texYScale, wallColor, tangent),
							proceduralMesh.AddVertex(point, normal, texXScale, texYScale, wallColor, tangent),
							proceduralMesh.AddVertex(point2, normal, texXScale, texYScale, wallColor, tangent)
						};
						proceduralMesh.AddTriangles(array);
					}
					else
					{
						array = new int[3]
						{
							proceduralMesh.AddVertex(new Vector3(0.5f * width, height, 0f), normal, texXScale, texYScale, wallColor, tangent),
							proceduralMesh.AddVertex(point, normal, texXScale, texYScale, wallColor, tangent),
							proceduralMesh.AddVertex(point2, normal, texXScale, texYScale, wallColor, tangent)
						};
						proceduralMesh.AddTriangles(array);
					}
					// Each curve segment is extruded by depth along -Z into a soffit strip. The
					// front edge is wall-coloured and the back edge uses the darkened colour, so
					// the recess reads as shaded.
					AddQuad(proceduralMesh, new Vector3[4]
					{
						point2,
						point,
						point + new Vector3(0f, 0f, 0f - depth),
						point2 + new Vector3(0f, 0f, 0f - depth)
					}, Vector3.one, new Color[4]
					{
						wallColor,
						wallColor,
						color,
						color
					}, loopUV: true, planar: false, rotate90: true);
				}
				// The loop's two fans leave a gap under the top edge between the corners. This
				// triangle closes it using both top corners and the curve point at t = 0.5.
				array = new int[3]
				{
					proceduralMesh.AddVertex(new Vector3(0.5f * width, height, 0f), normal, texXScale, texYScale, wallColor, tangent),
					proceduralMesh.AddVertex(new Vector3(-0.5f * width, height, 0f), normal, texXScale, texYScale, wallColor, tangent),
					proceduralMesh.AddVertex(Bezier.GetPoint(leftSpring, topLeft, topRight, rightSpring, 0.5f), normal, texXScale, texYScale, wallColor, tangent)
				};
				proceduralMesh.AddTriangles(array);
				// Side jambs run from each top corner down by faceHeight and back by depth.
				// BuildWindowSlot passes faceHeight equal to the window height, so there they span
				// the full opening.
				AddQuad(proceduralMesh, new Vector3[4]
				{
					topLeft,
					topLeft - Vector3.up * faceHeight,
					topLeft - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth),
					topLeft + new Vector3(0f, 0f, 0f - depth)
				}, Vector3.one, new Color[4]
				{
					wallColor,
					wallColor,
					color,
					color
				}, loopUV: true, planar: false, rotate90: true);
				AddQuad(proceduralMesh, new Vector3[4]
				{
					topRight - Vector3.up * faceHeight,
					topRight,
					topRight + new Vector3(0f, 0f, 0f - depth),
					topRight - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth)
				}, Vector3.one, new Color[4]
				{
					wallColor,
					wallColor,
					color,
					color
				}, loopUV: true, planar: false, rotate90: true);
				// Gateway mode adds a grey recessed ceiling at the foot of the jambs and a back
				// panel, both darker than the wall. It then adds a grille of thin tubes set back
				// by a random fraction of depth.
				if (isGateway)
				{
					Color color3 = Color.Lerp(Color.gray, Color.black, 0.5f);
					Color color4 = Color.Lerp(color3, Color.black, 0.5f);
					AddQuad(proceduralMesh, new Vector3[4]
					{
						topLeft - Vector3.up * faceHeight,
						topRight - Vector3.up * faceHeight,
						topRight - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth),
						topLeft - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth)
					}, Vector3.one, new Color[4]
					{
						color3,
						color3,
						color4,
						color4
					}, loopUV: true, planar: true, rotate90: false);
					AddQuad(proceduralMesh, new Vector3[4]
					{
						topLeft - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth),
						topRight - Vector3.up * faceHeight + new Vector3(0f, 0f, 0f - depth),
						topRight + new Vector3(0f, 0f, 0f - depth),
						topLeft + new Vector3(0f, 0f, 0f - depth)
					}, Vector3.one, new Color[4]
					{
						color4,
						color4,
						color4,
						color4
					}, loopUV: true, planar: false, rotate90: true);
					// barInset, drawn from 0.3 to 0.5, places all grille bars at the same random
					// depth behind the opening face, between 30% and 50% of depth.
					float barInset = Random.Range(0.3f, 0.5f);
					GameObject gameObject3 = BuildTube(0.05f, width, arcTrimMaterial, color3, color3);
					gameObject3.transform.position = topLeft - Vector3.up * faceHeight * 0.9f + new Vector3(0f, 0f, 0f - depth * barInset);
					gameObject3.transform.parent = proceduralMesh.transform;
					// BuildTube rises along +Y, so rotating -90 degrees about Z lays each
					// horizontal bar along +X, spanning the width from the left edge. The three
					// bars sit at 90%, 20% and 55% of faceHeight below the top.
					gameObject3.transform.Rotate(0f, 0f, -90f);
					GameObject gameObject4 = BuildTube(0.05f, width, arcTrimMaterial, color3, color3);
					gameObject4.transform.position = topLeft - Vector3.up * faceHeight * 0.2f + new Vector3(0f, 0f, 0f - depth * barInset);
					gameObject4.transform.parent = proceduralMesh.transform;
					gameObject4.transform.Rotate(0f, 0f, -90f);
					GameObject gameObject5 = BuildTube(0.05f, width, arcTrimMaterial, color3, color3);
					gameObject5.transform.position = topLeft - Vector3.up * faceHeight * 0.55f + new Vector3(0f, 0f, 0f - depth * barInset);
					gameObject5.transform.parent = proceduralMesh.transform;
					gameObject5.transform.Rotate(0f, 0f, -90f);
					// Six vertical bars are spaced at j/6 of the width from the left jamb foot,
					// that is at 0, 1/6, …, 5/6. Each rises faceHeight and is shaded from grey at
					// the bottom to darker grey at the top.
					for (int j = 0; j < 6; j++)
					{
						GameObject gameObject6 = BuildTube(0.05f, faceHeight, arcTrimMaterial, color3, color4);
						gameObject6.transform.position = Vector3.Lerp(topLeft - Vector3.up * faceHeight, topRight - Vector3.up * faceHeight, (float)j / 6f) + new Vector3(0f, 0f, 0f - depth * barInset);
						gameObject6.transform.parent = proceduralMesh.transform;
					}
				}
				// The root mesh is closed here, before the trim, because the trim is built on a
				// separate child ProceduralMesh with its own material.
				proceduralMesh.EndEditMesh();
			}
			// A trimSize of 0 (the default) skips both the trim and the supports.
			// BuildWindowSlot's complexity-3 case relies on this to get a bare arch.
			if (trimSize > 0f)
			{
				GameObject gameObject7 = new GameObject("Arc Trim");
				ProceduralMesh proceduralMesh2 = gameObject7.AddComponent<ProceduralMesh>();
				gameObject7.transform.parent = gameObject.transform;
				gameObject7.transform.localPosition = Vector3.zero;
				proceduralMesh2.material = arcTrimMaterial;
				proceduralMesh2.BeginEditMesh();
				// The inner outline is the arch curve pulled in by trimSize on each side and at
				// the top, and the outer outline is pushed out by the same amount. Both keep the
				// spring height, so the band between them is about 2*trimSize wide.
				Vector3 innerLeftSpring = new Vector3(width * -0.5f + trimSize, height * arcHeightRatio, 0f);
				Vector3 innerRightSpring = new Vector3(width * 0.5f - trimSize, height * arcHeightRatio, 0f);
				Vector3 innerTopLeft = new Vector3(width * -0.5f + trimSize, height - trimSize, 0f);
				Vector3 innerTopRight = new Vector3(width * 0.5f - trimSize, height - trimSize, 0f);
				Vector3 outerLeftSpring = new Vector3(width * -0.5f - trimSize, height * arcHeightRatio, 0f);
				Vector3 outerRightSpring = new Vector3(width * 0.5f + trimSize, height * arcHeightRatio, 0f);
				Vector3 outerTopLeft = new Vector3(width * -0.5f - trimSize, height + trimSize, 0f);
				Vector3 outerTopRight = new Vector3(width * 0.5f + trimSize, height + trimSize, 0f);
				for (int k = 0; k < complexity; k++)
				{
					float t3 = (float)k / (float)complexity;
					float t4 = (float)(k + 1) / (float)complexity;
					Vector3 point3 = Bezier.GetPoint(innerLeftSpring, innerTopLeft, innerTopRight, innerRightSpring, t3);
					Vector3 point4 = Bezier.GetPoint(innerLeftSpring, innerTopLeft, innerTopRight, innerRightSpring, t4);
					Vector3 point5 = Bezier.GetPoint(outerLeftSpring, outerTopLeft, outerTopRight, outerRightSpring, t3);
					Vector3 point6 = Bezier.GetPoint(outerLeftSpring, outerTopLeft, outerTopRight, outerRightSpring, t4);
					// The front face of the band is pushed forward by trimSize/2. It is built per
					// segment as a quad over the inner and outer points at t3 and t4, and its
					// texture scale is 1 with no tangent.
					array = new int[4]
					{
						proceduralMesh2.AddVertex(point3 + new Vector3(0f, 0f, trimSize * 0.5f), normal, 1f, 1f, trimColor, Vector4.zero),
						proceduralMesh2.AddVertex(point4 + new Vector3(0f, 0f, trimSize * 0.5f), normal, 1f, 1f, trimColor, Vector4.zero),
						proceduralMesh2.AddVertex(point5 + new Vector3(0f, 0f, trimSize * 0.5f), normal, 1f, 1f, trimColor, Vector4.zero),
						proceduralMesh2.AddVertex(point6 + new Vector3(0f, 0f, trimSize * 0.5f), normal, 1f, 1f, trimColor, Vector4.zero)
					};
					proceduralMesh2.AddTriangles(array[0], array[1], array[3], array[0], array[3], array[2]);
					// This is the inner underside of the band. It runs from +trimSize/2 to
					// -trimSize/2 in Z along the inner curve and is coloured with the darkest
					// shade.
					array = new int[4]
					{
						proceduralMesh2.AddVertex(point3 + new Vector3(0f, 0f, trimSize * 0.5f), normal, Vector2.zero, color2),
						proceduralMesh2.AddVertex(point4 + new Vector3(0f, 0f, trimSize * 0.5f), normal, Vector2.zero, color2),
						proceduralMesh2.AddVertex(point4 - new Vector3(0f, 0f, trimSize * 0.5f), normal, Vector2.zero, color2),
						proceduralMesh2.AddVertex(point3 - new Vector3(0f, 0f, trimSize * 0.5f), normal, Vector2.zero, color2)
					};
					proceduralMesh2.AddTriangles(array[0], array[3], array[1], array[3], array[2], array[1]);
					// This is the outer face of the band. U follows the curve parameter (t3 to
					// t4), so the texture runs once around the whole arc, and V runs 0 at the
					// front to 1 at the back. Colour also fades from trimColor to the dark shade.
					array = new int[4]
					{
						proceduralMesh2.AddVertex(point5 + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(t3, 0f), trimColor),
						proceduralMesh2.AddVertex(point6 + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(t4, 0f), trimColor),
						proceduralMesh2.AddVertex(point6 - new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(t4, 1f), color2),
						proceduralMesh2.AddVertex(point5 - new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(t3, 1f), color2)
					};
					proceduralMesh2.AddTriangles(array[0], array[1], array[3], array[3], array[1], array[2]);
				}
				// Supports are vertical posts from y = 0 up to the spring height on each side,
				// matching the band's width and thickness. They are skipped when the arch springs
				// from the ground (ratio 0) or when buildSupports is false.
				if (arcHeightRatio > 0f & buildSupports)
				{
					// The left post uses three quads: its front face, its inner side facing the
					// opening, and its outer side. The post has no back face.
					Vector3 supportInnerBase = new Vector3(width * -0.5f + trimSize, 0f, 0f);
					Vector3 supportOuterBase = new Vector3(width * -0.5f - trimSize, 0f, 0f);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerLeftSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(innerLeftSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[2], array[1], array[0], array[3], array[2]);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(innerLeftSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(innerLeftSpring + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[2], array[1], array[0], array[3], array[2]);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerLeftSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerLeftSpring + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[1], array[2], array[0], array[2], array[3]);
					// The same two base points are mirrored to the right side. The three
					// right-post quads use different index orders so their faces wind outward on
					// that side.
					supportInnerBase = new Vector3(width * 0.5f - trimSize, 0f, 0f);
					supportOuterBase = new Vector3(width * 0.5f + trimSize, 0f, 0f);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerRightSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(innerRightSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[1], array[2], array[0], array[2], array[3]);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerRightSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(outerRightSpring + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(supportOuterBase + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[2], array[1], array[0], array[3], array[2]);
					array = new int[4]
					{
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(0f, 0f), trimColor),
						proceduralMesh2.AddVertex(innerRightSpring + new Vector3(0f, 0f, trimSize * 0.5f), normal, new Vector2(1f, 0f), trimColor),
						proceduralMesh2.AddVertex(innerRightSpring + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(1f, 1f), trimColor),
						proceduralMesh2.AddVertex(supportInnerBase + new Vector3(0f, 0f, (0f - trimSize) * 0.5f), normal, new Vector2(0f, 1f), trimColor)
					};
					proceduralMesh2.AddTriangles(array[0], array[1], array[2], array[0], array[2], array[3]);
				}
				proceduralMesh2.EndEditMesh();
			}
			// Callers get the root's ProceduralMesh; its transform is the arch's transform, and
			// the stencil mask and trim are children of it.
			return proceduralMesh;
		}

		/// <summary>
		/// Builds a recessed doorway with its base on the local origin. It consists of a front
		/// frame of width edgeSize, side walls, a ceiling and a back wall at -depth, an inset door
		/// panel, and a flight of stairs climbing into the recess. A stencil mask matching the full
		/// opening is attached as a child.
		/// </summary>
		public static GameObject BuildDoorCave(float width, float height, float depth, Material wallMaterial, Material trimMaterial, Material stairsMaterial, Color wallColor, Color trimColor, Color stairsColor, float wallTexSizeX = 0.33f, float wallTexSizeY = 0.33f, float edgeSize = 0.1f, int stairCount = 3, float stairHeight = 0.3f, float stairDepth = 0.5f, bool light = false)
		{
			GameObject gameObject = new GameObject("Door cavity");
			GameObject gameObject2 = CreateStencilMask(width, height);
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = new Vector3(0f, height * 0.5f, 0f);
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = wallMaterial;
			proceduralMesh.BeginEditMesh();
			// `color` is the wall colour at half brightness. It shades the back edges of the
			// recess faces.
			Color color = Color.Lerp(wallColor, Color.black, 0.5f);
			// The outer corners trace the full opening. The inner corners are inset by edgeSize on
			// the left, right and top but not at the bottom, so the frame is an inverted U. With
			// width 1.2 and edgeSize 0.1, the inner edges are at x = ±0.5.
			Vector3 outerBottomLeft = new Vector3(width * -0.5f, 0f, 0f);
			Vector3 outerBottomRight = new Vector3(width * 0.5f, 0f, 0f);
			Vector3 outerTopLeft = new Vector3(width * -0.5f, height, 0f);
			Vector3 outerTopRight = new Vector3(width * 0.5f, height, 0f);
			Vector3 innerBottomLeft = new Vector3(width * -0.5f + edgeSize, 0f, 0f);
			Vector3 innerBottomRight = new Vector3(width * 0.5f - edgeSize, 0f, 0f);
			Vector3 innerTopLeft = new Vector3(width * -0.5f + edgeSize, height - edgeSize, 0f);
			Vector3 innerTopRight = new Vector3(width * 0.5f - edgeSize, height - edgeSize, 0f);
			// Front-frame vertices 0 to 7 go around the U: outer bottom-left, outer top-left,
			// inner top-left, inner bottom-left, then inner bottom-right, inner top-right, outer
			// top-right, outer bottom-right. All are trimColor and face +Z.
			proceduralMesh.AddVertex(outerBottomLeft, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(outerTopLeft, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(innerTopLeft, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(innerBottomLeft, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(innerBottomRight, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(innerTopRight, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(outerTopRight, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(outerBottomRight, new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, trimColor, Vector4.one);
			proceduralMesh.AddVertex(innerTopLeft + new Vector3(0f, 0f, 0f - depth), new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, Color.Lerp(wallColor, Color.black, 0.5f), Vector4.one, planar: true);
			proceduralMesh.AddVertex(innerBottomLeft + new Vector3(0f, 0f, 0f - depth), new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, Color.Lerp(wallColor, Color.black, 0.5f), Vector4.one, planar: true);
			proceduralMesh.AddVertex(innerBottomRight + new Vector3(0f, 0f, 0f - depth), new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, Color.Lerp(wallColor, Color.black, 0.5f), Vector4.one, planar: true);
			proceduralMesh.AddVertex(innerTopRight + new Vector3(0f, 0f, 0f - depth), new Vector3(0f, 0f, 1f), wallTexSizeX, wallTexSizeY, Color.Lerp(wallColor, Color.black, 0.5f), Vector4.one, planar: true);
			// The three quads are the left strip (0,3,2 / 0,2,1), the top strip (2,6,1 / 2,5,6)
			// and the right strip (4,7,6 / 4,6,5). The indices assume vertices 0 to 7 are the
			// first in this new mesh.
			proceduralMesh.AddTriangles(0, 3, 2, 0, 2, 1, 2, 6, 1, 2, 5, 6, 4, 7, 6, 4, 6, 5);
			// The left and right side walls run from the inner edge back by depth. The front edges
			// are wall-coloured and the back edges use the darkened colour. They carry normals +X
			// and -X so each faces into the opening.
			AddQuad(proceduralMesh, new Vector3[4]
			{
				innerBottomLeft,
				innerBottomLeft + new Vector3(0f, 0f, 0f - depth),
				innerTopLeft + new Vector3(0f, 0f, 0f - depth),
				innerTopLeft
			}, new Vector3(1f, 0f, 0f), new Color[4]
			{
				wallColor,
				color,
				color,
				wallColor
			}, loopUV: true, planar: false, rotate90: true);
			AddQuad(proceduralMesh, new Vector3[4]
			{
				innerBottomRight + new Vector3(0f, 0f, 0f - depth),
				innerBottomRight,
				innerTopRight,
				innerTopRight + new Vector3(0f, 0f, 0f - depth)
			}, new Vector3(-1f, 0f, 0f), new Color[4]
			{
				color,
				wallColor,
				wallColor,
				color
			}, loopUV: true, planar: false, rotate90: true);
			// The ceiling spans the inner top edge back to depth.
			AddQuad(proceduralMesh, new Vector3[4]
			{
				innerTopLeft + new Vector3(0f, 0f, 0f - depth),
				innerTopRight + new Vector3(0f, 0f, 0f - depth),
				innerTopRight,
				innerTopLeft
			}, new Vector3(0f, -1f, 0f), new Color[4]
			{
				color,
				color,
				wallColor,
				wallColor
			}, loopUV: true, planar: true, rotate90: true);
			// The back wall closes the recess at -depth and is uniformly darkened.
			AddQuad(proceduralMesh, new Vector3[4]
			{
				innerBottomRight + new Vector3(0f, 0f, 0f - depth),
				innerTopRight + new Vector3(0f, 0f, 0f - depth),
				innerTopLeft + new Vector3(0f, 0f, 0f - depth),
				innerBottomLeft + new Vector3(0f, 0f, 0f - depth)
			}, new Vector3(0f, -1f, 0f), new Color[4]
			{
				color,
				color,
				color,
				color
			}, loopUV: true, planar: false, rotate90: false);
			// The door panel is inset 0.2 from each side and from the top, and sits 0.05 in front
			// of the back wall so it does not coincide with it. A fixed colour is used, darkened
			// toward the top.
			Color color2 = new Color(0.2509804f, 0.18039216f, 0.13333334f);
			Color obj = Color.Lerp(color2, Color.black, 0.5f);
			AddQuad(proceduralMesh, new Vector3[4]
			{
				innerBottomRight + new Vector3(-0.2f, 0f, 0f - depth + 0.05f),
				innerTopRight + new Vector3(-0.2f, -0.2f, 0f - depth + 0.05f),
				innerTopLeft + new Vector3(0.2f, -0.2f, 0f - depth + 0.05f),
				innerBottomLeft + new Vector3(0.2f, 0f, 0f - depth + 0.05f)
			}, new Vector3(0f, -1f, 0f), new Color[4]
			{
				color2,
				obj,
				obj,
				color2
			}, loopUV: true, planar: false, rotate90: false);
			Color color3 = Color.Lerp(stairsColor, Color.black, 0.5f);
			// Each step adds a riser and then a tread. Step i rises from i*stairHeight to
			// (i+1)*stairHeight at z = -i*stairDepth, and its tread runs back to
			// -(i+1)*stairDepth. With the defaults (3 steps, 0.3, 0.5), the top tread is at y =
			// 0.9 and reaches z = -1.5, beyond a recess shallower than that.
			for (int i = 0; i < stairCount; i++)
			{
				AddQuad(proceduralMesh, new Vector3[4]
				{
					innerBottomLeft + Vector3.up * stairHeight * i + new Vector3(0f, 0f, (0f - stairDepth) * (float)i),
					innerBottomRight + Vector3.up * stairHeight * i + new Vector3(0f, 0f, (0f - stairDepth) * (float)i),
					innerBottomRight + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)i),
					innerBottomLeft + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)i)
				}, new Vector3(0f, 0f, -1f), new Color[4]
				{
					color3,
					color3,
					stairsColor,
					stairsColor
				}, loopUV: true, planar: false, rotate90: false);
				AddQuad(proceduralMesh, new Vector3[4]
				{
					innerBottomLeft + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)i),
					innerBottomRight + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)i),
					innerBottomRight + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)(i + 1)),
					innerBottomLeft + Vector3.up * stairHeight * (i + 1) + new Vector3(0f, 0f, (0f - stairDepth) * (float)(i + 1))
				}, new Vector3(0f, 1f, 0f), new Color[4]
				{
					stairsColor,
					stairsColor,
					color3,
					color3
				}, loopUV: true, planar: true, rotate90: false);
			}
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Builds a storefront window recess of width by height with its base on the local origin.
		/// The recess has a floor, and side and top walls unless `arc` is set. A "Glass" child
		/// holds a WindowPlane and a window-material quad at the back of the recess, and an
		/// optional copy of decalObject is placed just in front of the glass.
		/// </summary>
		public static GameObject BuildStoreFrontWindowCave(float width, float height, float depth, LevelBiome.BuildingSettings materialSet, Color wallColor, Color trimColor, GameObject decalObject = null, bool arc = false)
		{
			GameObject gameObject = new GameObject("Window Cavity");
			GameObject gameObject2 = CreateStencilMask(width, height);
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = new Vector3(0f, height * 0.5f, 0f);
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			Vector3[] array = new Vector3[4]
			{
				new Vector3(width * -0.5f, 0f, 0f),
				new Vector3(width * 0.5f, 0f, 0f),
				new Vector3(width * 0.5f, height, 0f),
				new Vector3(width * -0.5f, height, 0f)
			};
			proceduralMesh.material = materialSet.wallBase;
			Color color = Color.Lerp(wallColor, Color.black, 0.5f);
			proceduralMesh.BeginEditMesh();
			// The floor quad always runs from the opening's bottom edge back by depth, shaded
			// darker toward the back.
			AddQuad(proceduralMesh, new Vector3[4]
			{
				array[0],
				array[1],
				array[1] + new Vector3(0f, 0f, 0f - depth),
				array[0] + new Vector3(0f, 0f, 0f - depth)
			}, Vector3.one, new Color[4]
			{
				wallColor,
				wallColor,
				color,
				color
			}, loopUV: true, planar: true, rotate90: false);
			// When `arc` is set, the sides and top are left out and only the floor and glass are
			// built. This lets an arch built elsewhere provide the upper outline.
			if (!arc)
			{
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array[0],
					array[0] + new Vector3(0f, 0f, 0f - depth),
					array[3] + new Vector3(0f, 0f, 0f - depth),
					array[3]
				}, Vector3.one, new Color[4]
				{
					wallColor,
					color,
					color,
					wallColor
				}, loopUV: true, planar: false, rotate90: true);
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array[1],
					array[2],
					array[2] + new Vector3(0f, 0f, 0f - depth),
					array[1] + new Vector3(0f, 0f, 0f - depth)
				}, Vector3.one, new Color[4]
				{
					wallColor,
					wallColor,
					color,
					color
				}, loopUV: true, planar: false, rotate90: true);
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array[3],
					array[3] + new Vector3(0f, 0f, 0f - depth),
					array[2] + new Vector3(0f, 0f, 0f - depth),
					array[2]
				}, Vector3.one, new Color[4]
				{
					wallColor,
					wallColor,
					color,
					color
				}, loopUV: true, planar: false, rotate90: true);
			}
			proceduralMesh.EndEditMesh();
			// The glass child is lifted to mid-height. WindowPlane gets story 0 and the full
			// opening width; BuildWindowSlot uses story 1.
			GameObject gameObject3 = new GameObject("Glass");
			WindowPlane windowPlane = gameObject3.AddComponent<WindowPlane>();
			windowPlane.story = 0;
			windowPlane.width = width;
			gameObject3.transform.parent = gameObject.transform;
			gameObject3.transform.localPosition = new Vector3(0f, height * 0.5f, 0f);
			proceduralMesh = gameObject3.AddComponent<ProceduralMesh>();
			proceduralMesh.material = materialSet.window;
			proceduralMesh.BeginEditMesh();
			for (int i = 0; i < array.Length; i++)
			{
				// The glass corners are pushed back by depth so the pane sits at the back of the
				// recess, and lowered by height/2 to offset the glass object's lift.
				array[i] += new Vector3(0f, height * -0.5f, 0f - depth);
			}
			// The glass is one quad whose colour, including alpha, is picked once by WindowColor
			// for the whole pane.
			AddQuad(proceduralMesh, array, Vector3.one, WindowColor(materialSet));
			proceduralMesh.EndEditMesh();
			// The decal is a fresh instance parented to the glass, with its rotation reset. It
			// sits 0.01 toward +Z, which is in front of the recessed glass.
			if (null != decalObject)
			{
				GameObject gameObject4 = UnityEngine.Object.Instantiate(decalObject);
				gameObject4.transform.parent = gameObject3.transform;
				gameObject4.transform.localRotation = Quaternion.identity;
				gameObject4.transform.localPosition = new Vector3(0f, 0f, 0.01f);
			}
			return gameObject;
		}

		/// <summary>
		/// Builds a stacked column of `cells` segments, each a prism or a partial-ring sweep capped
		/// on top, on the wallHighlight material. Each segment's radius comes from its position in
		/// the stack: bottomRadius first, topRadius last, and radius0 and radius1 alternating
		/// between.
		/// </summary>
		public static GameObject BuildSideTrimPylon(LevelBiome.BuildingSettings materialSet, Color color, float height, int cells, float radius0, float radius1, float bottomRadius, float topRadius, int complexity, bool smooth = true, float squash = 0f)
		{
			// Both counts are clamped, so BuildWindowSlot's request for 16 cells with complexity 6
			// actually yields 6 cells of 5 sides.
			complexity = Mathf.Clamp(complexity, 3, 5);
			cells = Mathf.Clamp(cells, 4, 6);
			GameObject gameObject = new GameObject("Pylon");
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = materialSet.wallHighlight;
			// With smooth on, calculateNormals is turned off on the mesh; the wall quads below
			// supply their own horizontal radial normals.
			if (smooth)
			{
				proceduralMesh.calculateNormals = false;
			}
			proceduralMesh.BeginEditMesh();
			// angleStep spreads `complexity` steps over 360*(1-squash) degrees. With squash 0.75
			// and complexity 5, the steps are 18 degrees and the ring covers 0 to 90 degrees. With
			// squash 0, it is a full circle whose last point repeats the first.
			float cellHeight = height / (float)cells;
			float angleStep = 360f * (1f - squash) / (float)complexity;
			for (int i = 0; i < cells; i++)
			{
				// Each cell's cap fan centres on the axis at the top of that cell,
				// (i+1)*cellHeight.
				int capCenterIndex = proceduralMesh.AddVertex(new Vector3(0f, (float)i * cellHeight + cellHeight, 0f), Vector3.up, 1f, 1f, color, Vector4.one, planar: true);
				Vector3[] array = new Vector3[complexity + 1];
				Vector3[] array2 = new Vector3[complexity + 1];
				for (int j = 0; j <= complexity; j++)
				{
					// For 6 cells, cell 0 uses bottomRadius, cell 5 uses topRadius, cells 2 and 4
					// use radius0, and cells 1 and 3 use radius1.
					float ringRadius = ((i == 0) ? bottomRadius : ((i == cells - 1) ? topRadius : ((i % 2 == 0) ? radius0 : radius1)));
					Vector3 ringPoint = new Vector3(Mathf.Cos((float)j * angleStep * Mathf.Deg2Rad) * ringRadius, (float)i * cellHeight, Mathf.Sin((float)j * angleStep * Mathf.Deg2Rad) * ringRadius);
					array[j] = ringPoint;
					// array2 keeps the ring point with y zeroed, so its normalised value is the
					// outward horizontal direction used as each wall vertex's normal.
					array2[j] = ringPoint;
					array2[j].y = 0f;
				}
				for (int k = 0; k <= complexity; k++)
				{
					// k runs over complexity+1 ring points, and nextIndex wraps the last point
					// back to point 0. For a partial sweep this final quad and cap triangle cut
					// straight across the open side, closing the shape.
					int nextIndex = (k + 1) % (complexity + 1);
					AddQuad(proceduralMesh, new Vector3[4]
					{
						array[k],
						array[k] + Vector3.up * cellHeight,
						array[nextIndex] + Vector3.up * cellHeight,
						array[nextIndex]
					}, new Vector3[4]
					{
						array2[k].normalized,
						array2[k].normalized,
						array2[nextIndex].normalized,
						array2[nextIndex].normalized
					}, color);
					// The cap uses new vertices at the cell top with an upward normal, separate
					// from the wall vertices, so the sharp rim keeps distinct normals.
					int topVertex = proceduralMesh.AddVertex(array[k] + Vector3.up * cellHeight, Vector3.up, 1f, 1f, color, Vector4.one, planar: true);
					int nextTopVertex = proceduralMesh.AddVertex(array[nextIndex] + Vector3.up * cellHeight, Vector3.up, 1f, 1f, color, Vector4.one, planar: true);
					proceduralMesh.AddTriangles(capCenterIndex, nextTopVertex, topVertex);
				}
			}
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Picks a glass colour. With probability windowLightProbability, it samples
		/// windowLightColor at a random point with alpha 0.75. Otherwise it samples windowDarkColor
		/// with alpha between 0 and 0.1, so unlit panes are nearly transparent.
		/// </summary>
		private static Color WindowColor(LevelBiome.BuildingSettings materialSet)
		{
			Color color = new Color(0f, 0f, 0f, 0f);
			if (Random.value < materialSet.windowLightProbability)
			{
				color = materialSet.windowLightColor.Evaluate(Random.value);
				color.a = 0.75f;
			}
			else
			{
				color = materialSet.windowDarkColor.Evaluate(Random.value);
				color.a = Random.Range(0f, 0.1f);
			}
			return color;
		}

		/// <summary>
		/// Builds a wall window centred on the local origin. It has an optional plain recess, a
		/// glass child set back by depth, and a "Decoration" child whose trim is chosen by
		/// complexity. width and height describe the surrounding cell and are used only for the
		/// glass's WindowPlane width and for the case-6 pylons. windowWidth and windowHeight size
		/// the opening itself.
		/// </summary>
		public static GameObject BuildWindowSlot(LevelBiome.BuildingSettings materialSet, float width, float height, float windowWidth, float windowHeight, float depth, Color buildingMainColor, Color detailColor, int complexity = 6, float trimThickness = 0.05f, float trimDepth = 0.05f, float trimBottomThickness = 0.15f, float trimBottomDepth = 0.15f, float trimTopThickness = 0.2f, float trimTopDepth = 0.1f, float arcHeight = 0.5f)
		{
			GameObject gameObject = new GameObject("Window");
			// Unlike the other openings, this stencil mask stays at the origin, because the window
			// is already centred there.
			GameObject gameObject2 = CreateStencilMask(windowWidth, windowHeight);
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = Vector3.zero;
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			Vector3[] array2 = new Vector3[4]
			{
				new Vector3(windowWidth * -0.5f, windowHeight * -0.5f, 0f),
				new Vector3(windowWidth * 0.5f, windowHeight * -0.5f, 0f),
				new Vector3(windowWidth * 0.5f, windowHeight * 0.5f, 0f),
				new Vector3(windowWidth * -0.5f, windowHeight * 0.5f, 0f)
			};
			proceduralMesh.material = materialSet.wallBase;
			proceduralMesh.BeginEditMesh();
			// Plain recess walls are only built for complexity below 3. From 3 upward, the arches
			// added in the decoration child supply the recess instead.
			if (complexity < 3)
			{
				Color color = Color.Lerp(buildingMainColor, Color.black, 0.5f);
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array2[0],
					array2[0] + Vector3.forward * (0f - depth),
					array2[3] + Vector3.forward * (0f - depth),
					array2[3]
				}, Vector3.forward, new Color[4]
				{
					buildingMainColor,
					color,
					color,
					buildingMainColor
				});
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array2[0],
					array2[1],
					array2[1] + Vector3.forward * (0f - depth),
					array2[0] + Vector3.forward * (0f - depth)
				}, Vector3.forward, new Color[4]
				{
					buildingMainColor,
					buildingMainColor,
					color,
					color
				});
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array2[1],
					array2[2],
					array2[2] + Vector3.forward * (0f - depth),
					array2[1] + Vector3.forward * (0f - depth)
				}, Vector3.forward, new Color[4]
				{
					buildingMainColor,
					buildingMainColor,
					color,
					color
				});
				AddQuad(proceduralMesh, new Vector3[4]
				{
					array2[2],
					array2[3],
					array2[3] + Vector3.forward * (0f - depth),
					array2[2] + Vector3.forward * (0f - depth)
				}, Vector3.forward, new Color[4]
				{
					buildingMainColor,
					buildingMainColor,
					color,
					color
				});
			}
			proceduralMesh.EndEditMesh();
			// The glass sits at -depth, at the back of the recess. WindowPlane gets story 1 and
			// the cell width, not the window width.
			GameObject gameObject3 = new GameObject("Window Glass");
			WindowPlane windowPlane = gameObject3.AddComponent<WindowPlane>();
			windowPlane.story = 1;
			windowPlane.width = width;
			gameObject3.transform.parent = gameObject.transform;
			gameObject3.transform.localPosition = Vector3.forward * (0f - depth);
			gameObject3.transform.localRotation = Quaternion.identity;
			proceduralMesh = gameObject3.AddComponent<ProceduralMesh>();
			proceduralMesh.material = materialSet.window;
			proceduralMesh.BeginEditMesh();
			AddQuad(proceduralMesh, array2, Vector3.forward, WindowColor(materialSet));
			proceduralMesh.EndEditMesh();
			// The decoration child sits halfway into the recess. Cube and arch offsets below are
			// relative to that point, which is why the arches are shifted back by +depth/2.
			GameObject gameObject4 = new GameObject("Decoration");
			gameObject4.transform.parent = gameObject.transform;
			gameObject4.transform.localPosition = new Vector3(0f, 0f, depth * -0.5f);
			proceduralMesh = gameObject4.AddComponent<ProceduralMesh>();
			proceduralMesh.material = materialSet.wallHighlight;
			proceduralMesh.BeginEditMesh();
			Color color2 = Color.Lerp(detailColor, Color.black, 0.5f);
			// Case 1 adds only a sill. Case 2 adds a sill, a head and two side trims. Cases 3 to 6
			// add a sill plus BuildArc arches: case 3 has no trim, case 4 has trim of
			// trimThickness, case 5 adds a trim-only ring of trimTopThickness, and case 6 adds a
			// trim-only ring of trimBottomThickness and two side pylons. Complexity 0 or above 6
			// adds no decoration.
			switch (complexity)
			{
			case 1:
				// The sill is a box centred on the bottom edge. Its size grows with the window by
				// trimBottomThickness and trimBottomDepth: with windowWidth 1 and thickness 0.15,
				// it is 1.15 wide and 0.15*windowHeight tall.
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				break;
			case 2:
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimTopThickness), windowHeight * trimTopThickness, depth * (1f + trimTopDepth)), new Vector3(0f, windowHeight * 0.5f, 0f));
				// The side trims are boxes of full window height, centred on each vertical edge at
				// ±windowWidth/2.
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * trimThickness, windowHeight, depth * (1f + trimDepth)), new Vector3(windowWidth * 0.5f, 0f, 0f));
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * trimThickness, windowHeight, depth * (1f + trimDepth)), new Vector3(windowWidth * -0.5f, 0f, 0f));
				break;
			case 3:
			{
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				// BuildArc's origin is the base of its opening, so it is moved down by
				// windowHeight/2 to line up with this centred window. The six requested segments
				// stay six after BuildArc's clamp and rounding.
				Transform transform = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, 0f, 6, 1f, 1f, arcHeight).transform;
				transform.transform.parent = gameObject4.transform;
				transform.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				break;
			}
			case 4:
			{
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				Transform transform2 = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, trimThickness, 6, 1f, 1f, arcHeight).transform;
				transform2.transform.parent = gameObject4.transform;
				transform2.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				break;
			}
			case 5:
			{
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				Transform transform3 = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, trimThickness, 6, 1f, 1f, arcHeight).transform;
				transform3.transform.parent = gameObject4.transform;
				transform3.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				// This second arc has buildSupports off and trimOnly on, so it adds only a wider
				// trim ring over the first arc.
				Transform transform4 = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, trimTopThickness, 6, 1f, 1f, arcHeight, buildSupports: false, trimOnly: true).transform;
				transform4.transform.parent = gameObject4.transform;
				transform4.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				break;
			}
			case 6:
			{
				AddCube(proceduralMesh, detailColor, color2, new Vector3(windowWidth * (1f + trimBottomThickness), windowHeight * trimBottomThickness, depth * (1f + trimBottomDepth)), new Vector3(0f, (0f - windowHeight) * 0.5f, 0f));
				Transform transform5 = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, trimThickness, 6, 1f, 1f, arcHeight).transform;
				transform5.transform.parent = gameObject4.transform;
				transform5.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				Transform transform6 = BuildArc(windowWidth, windowHeight, windowHeight, depth, Vector3.forward, buildingMainColor, detailColor, Vector4.one, materialSet.wallBase, materialSet.wallHighlight, trimBottomThickness, 6, 1f, 1f, arcHeight, buildSupports: false, trimOnly: true).transform;
				transform6.transform.parent = gameObject4.transform;
				transform6.transform.localPosition = new Vector3(0f, (0f - windowHeight) * 0.5f, depth * 0.5f);
				// The pylons get the cell height, so they span the whole cell rather than the
				// window, and are placed at the cell's left and right edges at the cell's bottom.
				// Their radii come from the trim thickness values, with squash 0.75 giving a
				// quarter sweep.
				Transform transform7 = BuildSideTrimPylon(materialSet, detailColor, height, 16, trimBottomThickness, trimBottomThickness, trimTopThickness, trimTopThickness, 6, smooth: true, squash: 0.75f).transform;
				transform7.transform.parent = gameObject4.transform;
				transform7.transform.localPosition = new Vector3((0f - width) * 0.5f, (0f - height) * 0.5f, depth * 0.5f);
				Transform transform8 = BuildSideTrimPylon(materialSet, detailColor, height, 16, trimBottomThickness, trimBottomThickness, trimTopThickness, trimTopThickness, 6, smooth: true, squash: 0.75f).transform;
				transform8.transform.parent = gameObject4.transform;
				transform8.transform.localPosition = new Vector3(width * 0.5f, (0f - height) * 0.5f, depth * 0.5f);
				// The right pylon is turned -90 degrees about Y so its partial sweep mirrors the
				// left one.
				transform8.transform.localRotation = Quaternion.Euler(0f, -90f, 0f);
				break;
			}
			}
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Builds an awning hanging from y = 0 at the wall and reaching depth along +Z.
		/// complexityID 1 to 3 give a curved shade with side caps, and any other value gives a
		/// stepped flat shade with a front valance.
		/// </summary>
		public static GameObject BuildSunShade(Material material, int complexityID, float width, float depth)
		{
			GameObject gameObject = new GameObject("Sun Shade");
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = material;
			proceduralMesh.BeginEditMesh();
			switch (complexityID)
			{
			// The stepped shade drops in three rows: 0.2 at a third of depth, 0.1 more at two
			// thirds, and 0.033 more at the full depth. The row at the wall is grey and the rest
			// are white.
			default:
			{
				float y = 0f;
				Vector3 wallLeft = new Vector3(width * -0.5f, y, 0f);
				Vector3 wallRight = new Vector3(width * 0.5f, y, 0f);
				y -= 0.2f;
				Vector3 nearLeft = new Vector3(width * -0.5f, y, depth * 0.33f);
				Vector3 nearRight = new Vector3(width * 0.5f, y, depth * 0.33f);
				y -= 0.1f;
				Vector3 midLeft = new Vector3(width * -0.5f, y, depth * 0.66f);
				Vector3 midRight = new Vector3(width * 0.5f, y, depth * 0.66f);
				y -= 0.033f;
				Vector3 edgeLeft = new Vector3(width * -0.5f, y, depth);
				Vector3 edgeRight = new Vector3(width * 0.5f, y, depth);
				// The returned indices are stored but not used for triangles. The literal indices
				// below assume these eight vertices are the first in this new mesh, in left/right
				// pairs per row.
				int[] triangles = new int[8]
				{
					proceduralMesh.AddVertex(wallLeft, Vector3.up, 1f, 1f, Color.gray, Vector4.one, planar: true),
					proceduralMesh.AddVertex(wallRight, Vector3.up, 1f, 1f, Color.gray, Vector4.one, planar: true),
					proceduralMesh.AddVertex(nearLeft, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true),
					proceduralMesh.AddVertex(nearRight, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true),
					proceduralMesh.AddVertex(midLeft, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true),
					proceduralMesh.AddVertex(midRight, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true),
					proceduralMesh.AddVertex(edgeLeft, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true),
					proceduralMesh.AddVertex(edgeRight, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true)
				};
				// Each pair of triangles joins one row to the next, giving three strips from the
				// wall to the front edge.
				proceduralMesh.AddTriangles(0, 2, 3, 0, 3, 1, 2, 4, 5, 2, 5, 3, 4, 6, 7, 4, 7, 5);
				// The valance hangs 0.25 below the front edge. Its corners are listed right to
				// left so it winds to face outward.
				AddQuad(proceduralMesh, new Vector3[4]
				{
					edgeRight,
					edgeLeft,
					edgeLeft + Vector3.down * 0.25f,
					edgeRight + Vector3.down * 0.25f
				}, Vector3.up, Color.white);
				break;
			}
			// The curved shade samples a quarter-circle of radius `depth` around a centre at (0,
			// -depth, 0). The first row sits at the wall at y = 0.
			case 1:
			case 2:
			case 3:
			{
				int s = 6;
				Vector3 arcCenter = new Vector3(0f, 0f - depth, 0f);
				int rightHinge;
				for (int j = 0; j < s; j++)
				{
					// 90 / s is integer division, giving 15 degrees per step for s = 6. The rows
					// are at 0, 15, …, 75 degrees: row j has y = -depth + depth*cos and z =
					// depth*sin. V grows by depth*0.33 per row.
					Vector3 curvePoint = arcCenter + depth * new Vector3(0f, Mathf.Cos((float)(j * (90 / s)) * Mathf.Deg2Rad), Mathf.Sin((float)(j * (90 / s)) * Mathf.Deg2Rad));
					proceduralMesh.AddVertex(curvePoint + new Vector3((0f - width) * 0.5f, 0f, 0f), Vector3.up, new Vector2((0f - width) * 0.5f, depth * (float)j * 0.33f), (j == 0) ? Color.gray : Color.white);
					proceduralMesh.AddVertex(curvePoint + new Vector3(width * 0.5f, 0f, 0f), Vector3.up, new Vector2(width * 0.5f, depth * (float)j * 0.33f), (j == 0) ? Color.gray : Color.white);
				}
				// With 6 rows there are 5 strips, each adding two triangles between the left and
				// right vertices of row k and row k+1.
				int segmentCount = s - 1;
				int[] triangles2 = new int[segmentCount * 6];
				for (int k = 0; k < segmentCount; k++)
				{
					triangles2[k * 6] = k * 2;
					triangles2[k * 6 + 1] = k * 2 + 2;
					triangles2[k * 6 + 2] = k * 2 + 3;
					triangles2[k * 6 + 3] = k * 2;
					triangles2[k * 6 + 4] = k * 2 + 3;
					triangles2[k * 6 + 5] = k * 2 + 1;
				}
				proceduralMesh.AddTriangles(triangles2);
				// Each side cap adds a hinge vertex at the arc centre plus a fresh copy of the
				// curve rows. The copies let the caps keep their own vertices instead of sharing
				// the curved surface's.
				int leftHinge = proceduralMesh.AddVertex(arcCenter + new Vector3((0f - width) * 0.5f, 0f, 0f), Vector3.up, Vector2.zero, Color.white);
				rightHinge = proceduralMesh.AddVertex(arcCenter + new Vector3(width * 0.5f, 0f, 0f), Vector3.up, Vector2.zero, Color.white);
				for (int l = 0; l < s; l++)
				{
					Vector3 capCurvePoint = arcCenter + depth * new Vector3(0f, Mathf.Cos((float)(l * (90 / s)) * Mathf.Deg2Rad), Mathf.Sin((float)(l * (90 / s)) * Mathf.Deg2Rad));
					proceduralMesh.AddVertex(capCurvePoint + new Vector3((0f - width) * 0.5f, 0f, 0f), Vector3.up, new Vector2((0f - width) * 0.5f, depth * (float)l * 0.33f), (l == 0) ? Color.gray : Color.white);
					proceduralMesh.AddVertex(capCurvePoint + new Vector3(width * 0.5f, 0f, 0f), Vector3.up, new Vector2(width * 0.5f, depth * (float)l * 0.33f), (l == 0) ? Color.gray : Color.white);
				}
				// Left vertices in the copied rows sit at even offsets from leftHinge and right
				// vertices at even offsets from rightHinge, which is leftHinge+1. Each pass fans
				// one triangle from each hinge to two consecutive rows.
				for (int m = 0; m < segmentCount + 1; m++)
				{
					proceduralMesh.AddTriangles(leftHinge, leftHinge + (m + 1) * 2, leftHinge + m * 2);
					proceduralMesh.AddTriangles(rightHinge, rightHinge + m * 2, rightHinge + (m + 1) * 2);
				}
				break;
			}
			}
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Builds a horizontal band under a "Default trim" child of a "Story trim" root. The band
		/// has a front quad at z = depth, widened by depth on each side, and a top quad sloping
		/// from the wall at z = 0 out to the front's upper edge.
		/// </summary>
		public static GameObject BuildStoryTrim(LevelBiome.BuildingSettings settings, float width, float height, float depth, float complexity)
		{
			GameObject gameObject = new GameObject("Story trim");
			GameObject gameObject2 = new GameObject("Default trim");
			ProceduralMesh proceduralMesh = gameObject2.AddComponent<ProceduralMesh>();
			proceduralMesh.material = settings.wallHighlight;
			proceduralMesh.BeginEditMesh();
			// The front face is a width+2*depth wide rectangle, height tall and centred
			// vertically, pushed out to z = depth. ProceduralMesh.AddQuad takes the four indices
			// in order.
			Vector3 vector = new Vector3(width * -0.5f - depth, height * -0.5f, depth);
			Vector3 vector2 = new Vector3(width * 0.5f + depth, height * -0.5f, depth);
			Vector3 vector3 = new Vector3(width * 0.5f + depth, height * 0.5f, depth);
			Vector3 vector4 = new Vector3(width * -0.5f - depth, height * 0.5f, depth);
			int[] array = new int[4]
			{
				proceduralMesh.AddVertex(vector, Vector3.one, 1f, 1f, Color.white, Vector4.one),
				proceduralMesh.AddVertex(vector2, Vector3.one, 1f, 1f, Color.white, Vector4.one),
				proceduralMesh.AddVertex(vector3, Vector3.one, 1f, 1f, Color.white, Vector4.one),
				proceduralMesh.AddVertex(vector4, Vector3.one, 1f, 1f, Color.white, Vector4.one)
			};
			proceduralMesh.AddQuad(array);
			// The top face starts on the wall at ±width/2 and slopes forward to ±(width/2 + depth)
			// at z = depth, forming a bevel.
			vector = new Vector3(width * -0.5f - depth, height * 0.5f, depth);
			vector2 = new Vector3(width * -0.5f, height * 0.5f, 0f);
			vector3 = new Vector3(width * 0.5f, height * 0.5f, 0f);
			vector4 = new Vector3(width * 0.5f + depth, height * 0.5f, depth);
			array = new int[4]
			{
				proceduralMesh.AddVertex(vector2, Vector3.one, 1f, 1f, Color.white, Vector4.one, planar: true),
				proceduralMesh.AddVertex(vector, Vector3.one, 1f, 1f, Color.white, Vector4.one, planar: true),
				proceduralMesh.AddVertex(vector4, Vector3.one, 1f, 1f, Color.white, Vector4.one, planar: true),
				proceduralMesh.AddVertex(vector3, Vector3.one, 1f, 1f, Color.white, Vector4.one, planar: true)
			};
			proceduralMesh.AddQuad(array);
			proceduralMesh.EndEditMesh();
			gameObject2.transform.parent = gameObject.transform;
			return gameObject;
		}

		/// <summary>
		/// Builds a flat roof over the footprint polygon, with a mesh collider and a raised edge
		/// rim around its outline. It then randomly places a central roof prop and per-edge corner
		/// or street-edge props, skipping any that TestOverlap rejects.
		/// </summary>
		internal static GameObject BuildRoof(LevelBiome.BuildingSettings settings, BuildingZone building, int complexity = 0)
		{
			GameObject gameObject = new GameObject("Roof");
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = settings.roof;
			proceduralMesh.BeginEditMesh();
			// Vertices follow the order of building.corners and are lifted 0.1, so the indices
			// from Triangulate, which works on the same corner array, line up with them.
			for (int i = 0; i < building.corners.Length; i++)
			{
				proceduralMesh.AddVertex(building.corners[i] + Vector3.up * 0.1f, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true);
			}
			proceduralMesh.AddTriangles(MeshHelper.Triangulate(building.corners));
			proceduralMesh.EndEditMesh();
			// The collider reuses the mesh from this object's MeshFilter, so it must be assigned
			// after EndEditMesh has built that mesh.
			proceduralMesh.gameObject.AddComponent<MeshCollider>().sharedMesh = proceduralMesh.GetComponent<MeshFilter>().mesh;
			GameObject gameObject2 = new GameObject("Edge");
			proceduralMesh = gameObject2.AddComponent<ProceduralMesh>();
			proceduralMesh.material = settings.wallHighlight;
			proceduralMesh.BeginEditMesh();
			// The rim is 0.125 wide across the bisector and 0.25 tall, centred on the corner
			// height. The rim object is then raised 0.1 to sit at roof level.
			float edgeWidth = 0.125f;
			float edgeHeight = 0.25f;
			for (int j = 0; j < building.corners.Length; j++)
			{
				// Pass j builds the rim vertices for the next corner, cornerIndex = j+1. To do
				// that it needs the edges into and out of that corner. With 4 corners, pass 3
				// handles corner 0 using edges 3→0 and 0→1.
				int cornerIndex = (j + 1) % building.corners.Length;
				int nextCornerIndex = (cornerIndex + 1) % building.corners.Length;
				Vector3 normalized = Vector3.Cross(Vector3.up, (building.corners[cornerIndex] - building.corners[j]).normalized);
				Vector3 normalized2 = Vector3.Cross(Vector3.up, (building.corners[nextCornerIndex] - building.corners[cornerIndex]).normalized);
				// The two edge perpendiculars in the XZ plane are averaged into a bisector, so the
				// rim thickness is spread across the corner instead of along either edge.
				Vector3 bisector = (normalized + normalized2).normalized;
				proceduralMesh.AddVertex(building.corners[cornerIndex] - bisector * edgeWidth * 0.5f - Vector3.up * edgeHeight * 0.5f, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true);
				proceduralMesh.AddVertex(building.corners[cornerIndex] - bisector * edgeWidth * 0.5f + Vector3.up * edgeHeight * 0.5f, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true);
				proceduralMesh.AddVertex(building.corners[cornerIndex] + bisector * edgeWidth * 0.5f + Vector3.up * edgeHeight * 0.5f, Vector3.up, 1f, 1f, Color.white, Vector4.one, planar: true);
				// This vertex repeats the previous position without the planar flag. It gives the
				// outer face its own vertex, separate from the top face.
				proceduralMesh.AddVertex(building.corners[cornerIndex] + bisector * edgeWidth * 0.5f + Vector3.up * edgeHeight * 0.5f, Vector3.up, 1f, 1f, Color.white, Vector4.one);
				proceduralMesh.AddVertex(building.corners[cornerIndex] + bisector * edgeWidth * 0.5f - Vector3.up * edgeHeight * 0.5f, Vector3.up, 1f, 1f, Color.white, Vector4.one);
			}
			// Each corner owns five rim vertices, so slot k starts at index 5k, and each pass
			// joins slot k to slot k+1. Two quads form the minus-side face (vertices 0–1) and the
			// top (1–2), and a third forms the plus-side face (3–4). With 4 corners that is 20
			// vertices and 12 quads.
			for (int k = 0; k < building.corners.Length; k++)
			{
				int nextSlot = (k + 1) % building.corners.Length;
				for (int l = 0; l < 2; l++)
				{
					proceduralMesh.AddQuad(k * 5 + l + 1, k * 5 + l, nextSlot * 5 + l, nextSlot * 5 + l + 1);
				}
				proceduralMesh.AddQuad(k * 5 + 4, k * 5 + 3, nextSlot * 5 + 3, nextSlot * 5 + 4);
			}
			proceduralMesh.EndEditMesh();
			gameObject2.transform.parent = gameObject.transform;
			gameObject2.transform.localPosition = new Vector3(0f, 0.1f, 0f);
			// The central prop is tried once, with probability centerRoofPropFrequency. It is
			// placed at the footprint's average centre at roof height 0.1 and is not tested for
			// overlap.
			if (Random.Range(0f, 1f) < settings.centerRoofPropFrequency)
			{
				RoofProp roofProp = settings.GetRoofProp(RoofProp.PlacementMode.Center);
				if (null != roofProp)
				{
					Vector3 aVGCenter = building.AVGCenter;
					aVGCenter.y = 0.1f;
					// The copy is instantiated and its LevelProp, if any, is destroyed, so the
					// prefab returned by GetRoofProp keeps its own component.
					roofProp = UnityEngine.Object.Instantiate(roofProp);
					LevelProp component = roofProp.GetComponent<LevelProp>();
					if ((bool)component)
					{
						UnityEngine.Object.Destroy(component);
					}
					roofProp.transform.position = aVGCenter;
					roofProp.transform.parent = gameObject.transform;
					switch (roofProp.rotationMode)
					{
					case RoofProp.RotationMode.Random:
						roofProp.transform.localRotation = Quaternion.Euler(0f, Random.Range(-180, 180), 0f);
						break;
					case RoofProp.RotationMode.StreetAvg:
						// Atan2(x, z), converted from radians to degrees, gives the yaw that turns
						// +Z toward the building's average normal.
						roofProp.transform.localRotation = Quaternion.Euler(0f, Mathf.Atan2(building.AVGNormal.x, building.AVGNormal.z) * 57.29578f, 0f);
						break;
					}
				}
			}
			// A temporary box collider on the RoofProp layer is reused for each edge. It is
			// destroyed after the loop.
			BoxCollider boxCollider = new GameObject("temp").AddComponent<BoxCollider>();
			boxCollider.gameObject.layer = LayerMask.NameToLayer("RoofProp");
			boxCollider.center = new Vector3(0f, 0.5f, 0.1f);
			for (int m = 0; m < building.corners.Length; m++)
			{
				if (!(Random.Range(0f, 1f) < settings.roofPropFrequency))
				{
					continue;
				}
				bool isPrimaryWall = building.primaryWalls[m];
				// Each edge rolls roofPropFrequency once. The request flag adds StreetEdge for
				// primary walls and Default otherwise, and the prop returned may be of either
				// placement type.
				RoofProp roofProp2 = settings.GetRoofProp(RoofProp.PlacementMode.Corner | (isPrimaryWall ? RoofProp.PlacementMode.StreetEdge : RoofProp.PlacementMode.Default));
				if (null == roofProp2)
				{
					continue;
				}
				int nextCornerIndex = (m + 1) % building.corners.Length;
				Vector3 edgeStart = building.corners[m];
				Vector3 edgeEnd = building.corners[nextCornerIndex];
				Vector3 aVGCenter2 = building.AVGCenter;
				Vector3 position = Vector3.zero;
				// Street-edge props sit at the midpoint of the edge. Other props sit at the
				// centroid of the triangle formed by the edge's ends and the footprint centre,
				// pulling them inward. All are placed at the roof height of 0.1.
				if (roofProp2.placementMode == RoofProp.PlacementMode.StreetEdge)
				{
					position = edgeStart + (edgeEnd - edgeStart) * 0.5f;
					position.y = 0.1f;
				}
				else
				{
					position = (edgeStart + edgeEnd + aVGCenter2) / 3f;
					position.y = 0.1f;
				}
				Quaternion q = Quaternion.identity;
				switch (roofProp2.rotationMode)
				{
				case RoofProp.RotationMode.Random:
					q = Quaternion.Euler(0f, Random.Range(-180, 180), 0f);
					break;
				case RoofProp.RotationMode.Wall:
					// Wall rotation takes the yaw of the edge direction and adds 90 degrees, so
					// the prop faces across the edge rather than along it.
					q = Quaternion.Euler(0f, Mathf.Atan2(edgeEnd.x - edgeStart.x, edgeEnd.z - edgeStart.z) * 57.29578f + 90f, 0f);
					break;
				case RoofProp.RotationMode.StreetAvg:
					q = Quaternion.Euler(0f, Mathf.Atan2(building.AVGNormal.x, building.AVGNormal.z) * 57.29578f, 0f);
					break;
				}
				// For Default-placement props, the temporary box is laid along the edge: the
				// edge's length, 1 tall and 0.2 deep, centred 0.5 up. Otherwise the box is moved
				// to the world origin.
				if (roofProp2.placementMode == RoofProp.PlacementMode.Default)
				{
					boxCollider.transform.position = edgeStart + (edgeEnd - edgeStart) * 0.5f;
					boxCollider.transform.rotation = Quaternion.Euler(0f, Mathf.Atan2(edgeEnd.x - edgeStart.x, edgeEnd.z - edgeStart.z) * 57.29578f + 90f, 0f);
					boxCollider.size = new Vector3(Vector3.Distance(edgeStart, edgeEnd), 1f, 0.2f);
				}
				else
				{
					boxCollider.transform.position = Vector3.zero;
				}
				// The overlap test runs on the prefab's spacer at the candidate position. It uses
				// the roof's world rotation combined with q and the prefab's lossy scale. A prop
				// that overlaps is never instantiated.
				if (RoofProp.TestOverlap(roofProp2.spacer, Matrix4x4.TRS(position, gameObject.transform.rotation * q, roofProp2.transform.lossyScale)))
				{
					continue;
				}
				// Like the central prop, each accepted edge prop is a new instance with its
				// LevelProp removed. Rotation is set locally after parenting, so q is relative to
				// the roof.
				roofProp2 = UnityEngine.Object.Instantiate(roofProp2);
				LevelProp component2 = roofProp2.GetComponent<LevelProp>();
				if ((bool)component2)
				{
					UnityEngine.Object.Destroy(component2);
				}
				roofProp2.transform.position = position;
				roofProp2.transform.parent = gameObject.transform;
				roofProp2.transform.localRotation = q;
			}
			// The temporary collider's GameObject is destroyed on every path out of the loop,
			// including when no prop was placed.
			UnityEngine.Object.Destroy(boxCollider.gameObject);
			return gameObject;
		}

		/// <summary>
		/// Appends one quad as two triangles (0,1,2) and (0,2,3), so the corners must be given in
		/// winding order. With loopUV, each vertex uses the scale-based AddVertex overload with
		/// scale 1 and the planar flag. Otherwise the corners get fixed UVs (0,0), (1,0), (1,1),
		/// (0,1), and planar is ignored.
		/// </summary>
		private static void AddQuad(ProceduralMesh mesh, Vector3[] corners, Vector3 normal, Color color, bool loopUV = true, bool planar = false)
		{
			if (loopUV)
			{
				int firstVertex = mesh.AddVertex(corners[0], normal, 1f, 1f, color, Vector4.one, planar);
				mesh.AddVertex(corners[1], normal, 1f, 1f, color, Vector4.one, planar);
				mesh.AddVertex(corners[2], normal, 1f, 1f, color, Vector4.one, planar);
				mesh.AddVertex(corners[3], normal, 1f, 1f, color, Vector4.one, planar);
				mesh.AddTriangles(firstVertex, firstVertex + 1, firstVertex + 2, firstVertex, firstVertex + 2, firstVertex + 3);
				return;
			}
			int firstFixedUvVertex = mesh.AddVertex(corners[0], normal, Vector2.zero, color);
			mesh.AddVertex(corners[1], normal, new Vector2(1f, 0f), color);
			mesh.AddVertex(corners[2], normal, new Vector2(1f, 1f), color);
			mesh.AddVertex(corners[3], normal, new Vector2(0f, 1f), color);
			mesh.AddTriangles(firstFixedUvVertex, firstFixedUvVertex + 1, firstFixedUvVertex + 2, firstFixedUvVertex, firstFixedUvVertex + 2, firstFixedUvVertex + 3);
		}

		/// <summary>
		/// Same as the single-colour overload, but each corner takes its own colour. The rotate90
		/// flag is passed to AddVertex only on the loopUV path; the fixed-UV path ignores both
		/// planar and rotate90.
		/// </summary>
		private static void AddQuad(ProceduralMesh mesh, Vector3[] corners, Vector3 normal, Color[] color, bool loopUV = true, bool planar = false, bool rotate90 = false)
		{
			if (loopUV)
			{
				int firstVertex = mesh.AddVertex(corners[0], normal, 1f, 1f, color[0], Vector4.one, planar, rotate90);
				mesh.AddVertex(corners[1], normal, 1f, 1f, color[1], Vector4.one, planar, rotate90);
				mesh.AddVertex(corners[2], normal, 1f, 1f, color[2], Vector4.one, planar, rotate90);
				mesh.AddVertex(corners[3], normal, 1f, 1f, color[3], Vector4.one, planar, rotate90);
				mesh.AddTriangles(firstVertex, firstVertex + 1, firstVertex + 2, firstVertex, firstVertex + 2, firstVertex + 3);
				return;
			}
			int firstFixedUvVertex = mesh.AddVertex(corners[0], normal, Vector2.zero, color[0]);
			mesh.AddVertex(corners[1], normal, new Vector2(1f, 0f), color[1]);
			mesh.AddVertex(corners[2], normal, new Vector2(1f, 1f), color[2]);
			mesh.AddVertex(corners[3], normal, new Vector2(0f, 1f), color[3]);
			mesh.AddTriangles(firstFixedUvVertex, firstFixedUvVertex + 1, firstFixedUvVertex + 2, firstFixedUvVertex, firstFixedUvVertex + 2, firstFixedUvVertex + 3);
		}

		/// <summary>
		/// Appends a quad with a separate normal per corner and fixed 0..1 UVs. BuildSideTrimPylon
		/// uses it to give pylon walls smooth radial normals.
		/// </summary>
		private static void AddQuad(ProceduralMesh mesh, Vector3[] corners, Vector3[] normal, Color color)
		{
			int firstVertex = mesh.AddVertex(corners[0], normal[0], Vector2.zero, color);
			mesh.AddVertex(corners[1], normal[1], new Vector2(1f, 0f), color);
			mesh.AddVertex(corners[2], normal[2], new Vector2(1f, 1f), color);
			mesh.AddVertex(corners[3], normal[3], new Vector2(0f, 1f), color);
			mesh.AddTriangles(firstVertex, firstVertex + 1, firstVertex + 2, firstVertex, firstVertex + 2, firstVertex + 3);
		}

		/// <summary>
		/// Adds four faces of a box of the given size centred at offset: front (+Z half), top, left
		/// and right. The back and bottom are not built. Every face is given Vector3.up as its
		/// normal, and only the top fades to shadeColor toward the back.
		/// </summary>
		private static void AddCube(ProceduralMesh mesh, Color color, Color shadeColor, Vector3 size, Vector3 offset)
		{
			AddQuad(mesh, new Vector3[4]
			{
				offset + Mul(size, new Vector3(-0.5f, -0.5f, 0.5f)),
				offset + Mul(size, new Vector3(0.5f, -0.5f, 0.5f)),
				offset + Mul(size, new Vector3(0.5f, 0.5f, 0.5f)),
				offset + Mul(size, new Vector3(-0.5f, 0.5f, 0.5f))
			}, Vector3.up, new Color[4]
			{
				color,
				color,
				color,
				color
			}, loopUV: true, planar: false);
			AddQuad(mesh, new Vector3[4]
			{
				offset + Mul(size, new Vector3(-0.5f, 0.5f, 0.5f)),
				offset + Mul(size, new Vector3(0.5f, 0.5f, 0.5f)),
				offset + Mul(size, new Vector3(0.5f, 0.5f, -0.5f)),
				offset + Mul(size, new Vector3(-0.5f, 0.5f, -0.5f))
			}, Vector3.up, new Color[4]
			{
				color,
				color,
				shadeColor,
				shadeColor
			}, loopUV: true, planar: true);
			AddQuad(mesh, new Vector3[4]
			{
				offset + Mul(size, new Vector3(-0.5f, -0.5f, -0.5f)),
				offset + Mul(size, new Vector3(-0.5f, -0.5f, 0.5f)),
				offset + Mul(size, new Vector3(-0.5f, 0.5f, 0.5f)),
				offset + Mul(size, new Vector3(-0.5f, 0.5f, -0.5f))
			}, Vector3.up, new Color[4]
			{
				color,
				color,
				color,
				color
			}, loopUV: true, planar: false, rotate90: true);
			AddQuad(mesh, new Vector3[4]
			{
				offset + Mul(size, new Vector3(0.5f, -0.5f, 0.5f)),
				offset + Mul(size, new Vector3(0.5f, -0.5f, -0.5f)),
				offset + Mul(size, new Vector3(0.5f, 0.5f, -0.5f)),
				offset + Mul(size, new Vector3(0.5f, 0.5f, 0.5f))
			}, Vector3.up, new Color[4]
			{
				color,
				color,
				color,
				color
			}, loopUV: true, planar: false, rotate90: true);
		}

		/// <summary>
		/// Builds a simple box roof: width by 0.5 by depth, centred on the origin, in white on the
		/// roof material. complexity does not change the result.
		/// </summary>
		public static GameObject BuildRoof(LevelBiome.BuildingSettings settings, float width, float depth, int complexity)
		{
			GameObject gameObject = new GameObject("Roof");
			ProceduralMesh proceduralMesh = gameObject.AddComponent<ProceduralMesh>();
			proceduralMesh.material = settings.roof;
			proceduralMesh.BeginEditMesh();
			AddCube(proceduralMesh, Color.white, Color.white, new Vector3(width, 0.5f, depth), Vector3.zero);
			proceduralMesh.EndEditMesh();
			return gameObject;
		}

		/// <summary>
		/// Multiplies two vectors component by component. For example, size (2, 0.5, 4) times
		/// (-0.5, 0.5, 0.5) gives the corner (-1, 0.25, 2).
		/// </summary>
		private static Vector3 Mul(Vector3 a, Vector3 b)
		{
			a.x *= b.x;
			a.y *= b.y;
			a.z *= b.z;
			return a;
		}

		/// <summary>
		/// Returns the alpha drawn on the previous call and stores a new random value in 0..1 for
		/// the next one, so each result is one call behind the draw.
		/// </summary>
		private float RandomAlpha()
		{
			float randomAlpha = _randomAlpha;
			_randomAlpha = Random.Range(0f, 1f);
			return randomAlpha;
		}
	}
}
