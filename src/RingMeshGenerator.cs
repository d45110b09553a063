/*
 * Builds a flat ring or arc mesh on the XY plane out of segments, each a band between an inner and
 * an outer ellipse, filled from the start angle by fillAmount. Callers set the public fields and
 * call Populate, which clamps the inputs, reuses or reallocates its arrays, writes vertices in one
 * of four layouts, rewrites indices only when flagged, then rewrites UVs and colours. The arrays
 * persist between calls, so unfilled parts become degenerate quads rather than being removed.
 */
using UnityEngine;

public class RingMeshGenerator {
    public enum GapType { Normal = 0, RectGap = 1, RectSegment = 2 };
    public enum TextureType { Ring = 0, Line = 1, Repeat = 2 };
    public enum RoundingType { Normal = 0, Up = 1, Down = 2 };

    public int segments = 1;
    public int details = 0;
    public GapType gapType = GapType.Normal;
    public float gap = 0;
    public bool fixedGap = false;
    public float length = Mathf.PI * 2;
    public float angle = 0;
    public bool invert = false;
    public float fillAmount = 0;
    public bool fillFullSegments = true;
    public RoundingType roundingType = RoundingType.Normal;
    public Color color = Color.white;
    public Sprite sprite;
    public TextureType textureType = TextureType.Ring;
    public bool flipTexture = false;
    public Vector2 size;
    public float thickness = 0.25f;

    private bool dividedSegments {
        get {
            // True when segments must own separate vertices: with a gap, a rectangular end type or
            // a repeated texture, neighbours can't share an edge.
            return textureType == TextureType.Repeat || gap > 0 || gapType != GapType.Normal;
        }
    }
    private int vertexCount {
        get {
            // For example 4 segments with 1 detail give 10 shared vertices or 4 × (4 + 2) = 24
            // divided ones.
            return !dividedSegments ? (segments + 1) * 2 : segments * (4 + details * 2);
        }
    }
    private int segmentVertexCount {
        get {
            return !dividedSegments ? 2 : 4 + details * 2;
        }
    }
    private int detailSplits {
        get {
            // Detail splits apply only in the divided layout; the shared layout has one quad per
            // segment.
            return !dividedSegments ? 0 : details;
        }
    }
    private int triangleCount {
        get {
            // Counts indices, not triangles: 6 per quad, one quad per segment plus one per split,
            // so 4 segments with 1 split need 48.
            return segments * 6 * (1 + detailSplits);
        }
    }

    Vector3[] vertices;
    Color32[] colors;
    Vector2[] uv;
    int[] triangles;
    public bool trianglesChanged = false;
    /// <summary>
    /// Populate reads reset but does not clear it, so it forces a full rebuild on every call while
    /// set.
    /// </summary>
    public bool reset = false;

    public void Populate(Mesh m) {
        if (segments < 1)
            segments = 1;
        if (details < 0)
            details = 0;
        gap = Mathf.Clamp01(gap);
        fillAmount = Mathf.Clamp01(fillAmount);
        thickness = Mathf.Clamp01(thickness);

        // Outside play mode the arrays are always rebuilt; m.Clear drops the old triangles so they
        // can't index past a shorter vertex array before new ones are set.
        if (vertices == null || vertexCount != vertices.Length || triangles == null || triangles.Length != triangleCount || !Application.isPlaying || reset) {
            vertices = new Vector3[vertexCount];
            colors = new Color32[vertexCount];
            uv = new Vector2[vertexCount];
            m.Clear();
            trianglesChanged = true;
        }

        Vector2 outerSize = size * 0.5f;
        // With size (2, 2) and thickness 0.25 the outer radii are 1 and the inner radii 0.75.
        Vector2 innerSize = outerSize * (1 - thickness);
        float deltaAngle = length / segments;
        // A fixed gap is gap × π radians whatever the segment count; otherwise it is that fraction
        // of each segment, e.g. 4 segments over a full turn with gap 0.1 give about 0.157 radians.
        float deltaGap = fixedGap ? gap * Mathf.PI : gap * deltaAngle;
        float deltaSegmentAngle = deltaAngle - deltaGap;
        // Adding π/2 puts angle 0 at the top (+Y). Inverted rings start at the far end and step
        // backwards; swapping the inner and outer slots then keeps GetTriangles' fixed index
        // pattern winding the same way.
        float a = (invert ? angle - deltaGap * 0.5f + length : angle + deltaGap * 0.5f) + Mathf.PI * 0.5f;
        int index0 = invert ? 1 : 0;
        int index1 = invert ? 0 : 1;
        int inv = invert ? -1 : 1;

        if (dividedSegments) {
            // Whole segments shown: for 4 segments at fill 0.6 (2.4), Down or fillFullSegments off
            // floors to 2, Up gives 3, Normal rounds to 2.
            int complete = !fillFullSegments || roundingType == RoundingType.Down ? Mathf.FloorToInt(segments * fillAmount) : roundingType == RoundingType.Up ? Mathf.CeilToInt(segments * fillAmount) : Mathf.RoundToInt(segments * fillAmount);
            // Only when partial segments are allowed: the leftover of the next segment, (0.6 −
            // 0.25 × 2) × 4 = 0.4 in that example.
            float rest = fillFullSegments || complete == segments ? 0 : (fillAmount - 1f / segments * complete) * segments;
            Vector2 p;
            // RectSegment gives each block straight, parallel ends and draws whole segments only.
            if (gapType == GapType.RectSegment && thickness < 1) {
                // Distance between a segment's two inner corners at radius innerSize.x, used to
                // normalise the chord direction.
                float chordLength = innerSize.x * Mathf.Sin(deltaSegmentAngle * 0.5f) * 2f;
                float aspect = innerSize.y / innerSize.x;

                for (int i = 0; i < segments; i++) {
                    if (i < complete) {
                        Vector2 s1 = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * innerSize.x;
                        Vector2 e1 = new Vector2(Mathf.Cos(a + deltaSegmentAngle * inv), Mathf.Sin(a + deltaSegmentAngle * inv)) * innerSize.x;
                        // The unit chord turned 90° and scaled by the band width offsets each
                        // inner corner to its outer one, so both ends share one direction; y is
                        // then squashed by aspect to follow the ellipse.
                        p = (e1 - s1) / chordLength * (invert ? -1 : 1);
                        p = new Vector2(p.y, -p.x) * (outerSize.x - innerSize.x);
                        Vector2 s2 = s1 + p;
                        Vector2 e2 = e1 + p;

                        vertices[i * segmentVertexCount + index0] = new Vector3(s1.x, s1.y * aspect, 0);
                        vertices[i * segmentVertexCount + index1] = new Vector3(s2.x, s2.y * aspect, 0);
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index0] = new Vector3(e1.x, e1.y * aspect, 0);
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index1] = new Vector3(e2.x, e2.y * aspect, 0);
                        for (int j = 0; j < detailSplits; j++) {
                            p = new Vector2(Mathf.Cos(a + deltaSegmentAngle / (detailSplits + 1) * (j + 1) * inv), Mathf.Sin(a + deltaSegmentAngle / (detailSplits + 1) * (j + 1) * inv));
                            vertices[i * segmentVertexCount + 2 + j * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                            vertices[i * segmentVertexCount + 2 + j * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                        }

                        // Only drawn segments advance a; every segment after the first hidden one
                        // is hidden too.
                        a += deltaAngle * inv;
                    } else {
                        for (int j = 0; j < segmentVertexCount; j++) {
                            // Zeroed vertices collapse the segment's quads while keeping the
                            // vertex count fixed.
                            vertices[i * segmentVertexCount + j] = Vector3.zero;
                        }
                    }
                }
            } else if (gapType == GapType.RectGap && gap > 0 && thickness < 1) {
                float chordLength = innerSize.x * Mathf.Sin(deltaGap * 0.5f) * 2f;
                float aspect = innerSize.y / innerSize.x;

                for (int i = 0; i < segments; i++) {
                    // Whole segments, plus the partial one when allowed and above 1% of a segment;
                    // thinner slivers are skipped.
                    if (fillAmount != 0 && (i < complete || (i == complete && (!fillFullSegments && rest > 0.01f)))) {
                        // The partial segment spans rest of a full segment's angle, e.g. 0.4 of
                        // it.
                        float segmentAngle = i == complete ? deltaSegmentAngle * rest : deltaSegmentAngle;

                        Vector2 s1 = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * innerSize.x;
                        Vector2 e1 = new Vector2(Mathf.Cos(a - deltaGap * inv), Mathf.Sin(a - deltaGap * inv)) * innerSize.x;
                        p = (s1 - e1) / chordLength * inv;
                        p = new Vector2(p.y, -p.x) * (outerSize.x - innerSize.x);
                        Vector2 e2 = s1 + p;

                        vertices[i * segmentVertexCount + index0] = new Vector3(s1.x, s1.y * aspect, 0);
                        vertices[i * segmentVertexCount + index1] = new Vector3(e2.x, e2.y * aspect, 0);
                        for (int j = 0; j < detailSplits; j++) {
                            p = new Vector2(Mathf.Cos(a + segmentAngle / (detailSplits + 1) * (j + 1) * inv), Mathf.Sin(a + segmentAngle / (detailSplits + 1) * (j + 1) * inv));
                            vertices[i * segmentVertexCount + 2 + j * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                            vertices[i * segmentVertexCount + 2 + j * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                        }
                        Vector2 s2 = new Vector2(Mathf.Cos(a + segmentAngle * inv), Mathf.Sin(a + segmentAngle * inv)) * innerSize.x;
                        Vector2 e4 = new Vector2(Mathf.Cos(a + (segmentAngle + deltaGap) * inv), Mathf.Sin(a + (segmentAngle + deltaGap) * inv)) * innerSize.x;
                        p = (e4 - s2) / chordLength * inv;
                        p = new Vector2(p.y, -p.x) * (outerSize.x - innerSize.x);
                        Vector2 e3 = s2 + p;
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index0] = new Vector3(s2.x, s2.y * aspect, 0);
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index1] = new Vector3(e3.x, e3.y * aspect, 0);

                        a += deltaAngle * inv;
                    } else {
                        for (int j = 0; j < segmentVertexCount; j++) {
                            vertices[i * segmentVertexCount + j] = Vector3.zero;
                        }
                    }
                }
            } else {
                for (int i = 0; i < segments; i++) {
                    // Same rule: segments before complete, and segment complete only as a partial
                    // above 1%.
                    if (i <= complete && (i != complete || (!fillFullSegments && rest > 0.01f))) {
                        float segmentAngle = i == complete ? deltaSegmentAngle * rest : deltaSegmentAngle;

                        p = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                        vertices[i * segmentVertexCount + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                        vertices[i * segmentVertexCount + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                        for (int j = 0; j < detailSplits; j++) {
                            // Detail pairs split the drawn angle evenly, e.g. 2 splits sit at one
                            // and two thirds of it.
                            p = new Vector2(Mathf.Cos(a + segmentAngle / (detailSplits + 1) * (j + 1) * inv), Mathf.Sin(a + segmentAngle / (detailSplits + 1) * (j + 1) * inv));
                            vertices[i * segmentVertexCount + 2 + j * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                            vertices[i * segmentVertexCount + 2 + j * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                        }
                        p = new Vector2(Mathf.Cos(a + segmentAngle * inv), Mathf.Sin(a + segmentAngle * inv));
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                        vertices[i * segmentVertexCount + 2 + detailSplits * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);

                        a += deltaAngle * inv;
                    } else {
                        for (int j = 0; j < segmentVertexCount; j++) {
                            vertices[i * segmentVertexCount + j] = Vector3.zero;
                        }
                    }
                }
            }
        } else {
            // Shared layout truncates, so 4 segments at fill 0.6 give complete = 2 and pairs 0 to
            // 2 sit on whole boundaries; at fill 1 every pair is whole.
            int complete = (int)(fillAmount * segments);
            Vector2 p = Vector3.zero;
            for (int i = 0; i < segments + 1; i++) {
                if (i == complete + 1) {
                    // a is already one step past the last whole pair, so it backs up a step and
                    // adds the leftover: 270 − 90 + 36 = 216° from the start in the example. At
                    // fill 0 this pair lands on pair 0, giving an empty ring.
                    a += (-deltaAngle + deltaAngle * ((fillAmount - (float)complete / (float)segments) * segments)) * (invert ? -1 : 1);
                    p = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    vertices[i * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                    vertices[i * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                    // Later pairs reuse this inner point, so their quads collapse and the ring
                    // ends at the fill angle.
                    p = new Vector2(p.x * innerSize.x, p.y * innerSize.y);
                } else if (i > complete + 1) {
                    vertices[i * 2] = vertices[i * 2 + 1] = new Vector3(p.x, p.y, 0);
                } else {
                    p = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    vertices[i * 2 + index0] = new Vector3(p.x * innerSize.x, p.y * innerSize.y, 0);
                    vertices[i * 2 + index1] = new Vector3(p.x * outerSize.x, p.y * outerSize.y, 0);
                    a += invert ? -deltaAngle : deltaAngle;
                }
            }
        }
        m.vertices = vertices;

        // Indices depend only on the counts, so they are rewritten only when trianglesChanged was
        // set, by a reallocation or by the caller.
        if (trianglesChanged) {
            m.triangles = GetTriangles();
            trianglesChanged = false;
        }

        // UVs come after the vertex pass because Ring mode reads the new positions.
        UpdateUV(m);
        SetColor(m);
    }


    int[] GetTriangles() {
        if (triangles == null || triangles.Length != triangleCount)
            triangles = new int[triangleCount];

        // Each quad joins a pair with the next: with p1 its first slot, the triangles are (p1,
        // p1+2, p1+1) and (p1+2, p1+3, p1+1).
        int triPerSeg = (1 + detailSplits) * 6;
        for (int i = 0; i < segments; i++) {
            for (int j = 0; j < 1 + detailSplits; j++) {
                // Shared rings step two vertices per segment so neighbours reuse a pair; divided
                // rings step a whole block, and j walks the detail pairs inside it.
                int p1 = i * (dividedSegments ? segmentVertexCount : 2) + j * 2;
                int p2 = p1 + 3;
                triangles[i * triPerSeg + j * 6 + 0] = p1 + 0;
                triangles[i * triPerSeg + j * 6 + 1] = p2 - 1;
                triangles[i * triPerSeg + j * 6 + 2] = p1 + 1;
                triangles[i * triPerSeg + j * 6 + 3] = p2 - 1;
                triangles[i * triPerSeg + j * 6 + 4] = p2 + 0;
                triangles[i * triPerSeg + j * 6 + 5] = p1 + 1;
            }
        }
        return triangles;
    }

    void SetColor(Mesh mesh) {
       for (int i = 0; i < colors.Length; i++) {
            colors[i] = color;
        }
        mesh.colors32 = colors;
    }

    void UpdateUV(Mesh mesh) {
        Rect spriteRect = new Rect(0, 0, 1, 1);
        if (null != sprite) {
            // Converts the sprite's pixel rect into 0–1 texture coordinates so atlas sprites map
            // correctly; without a sprite the whole texture is used.
            spriteRect = new Rect(sprite.rect.x / sprite.texture.width, sprite.rect.y / sprite.texture.height,
                sprite.rect.width / sprite.texture.width, sprite.rect.height / sprite.texture.height);
            if (flipTexture) {
                // Starting at the right edge with a negative width makes u run backwards.
                spriteRect.x = spriteRect.xMax;
                spriteRect.width *= -1;
            }
        }

        if (textureType == TextureType.Ring) {
            Vector2 half = size * 0.5f;
            for (int i = 0; i < vertices.Length; i++) {
                // Projects the mesh flat onto the sprite: with size (2, 2), a vertex at (0, 1)
                // gets the horizontal middle and the top edge, and zeroed vertices land in the
                // centre.
                uv[i] = new Vector2(spriteRect.xMin + (half.x + vertices[i].x) / size.x * spriteRect.width, spriteRect.yMin + (half.y + vertices[i].y) / size.y * spriteRect.height);
            }
        } else if (textureType == TextureType.Repeat) {
            // Repeat always uses the divided layout, so every segment gets the whole sprite width.
            float uvW = spriteRect.width;
            // Invert puts the outer vertex in slot 0, so swapping these keeps yMax on the outer
            // edge.
            float uvIn = invert ? spriteRect.yMax : spriteRect.yMin;
            float uvOut = invert ? spriteRect.yMin : spriteRect.yMax;
            for (int i = 0; i < segments; i++) {
                uv[i * segmentVertexCount + 0] = new Vector2(spriteRect.xMin, uvIn);
                uv[i * segmentVertexCount + 1] = new Vector2(spriteRect.xMin, uvOut);
                for (int j = 0; j < detailSplits; j++) {
                    uv[i * segmentVertexCount + 2 + j * 2 + 0] = new Vector2(spriteRect.xMin + uvW / (detailSplits + 1) * (j + 1), uvIn);
                    uv[i * segmentVertexCount + 2 + j * 2 + 1] = new Vector2(spriteRect.xMin + uvW / (detailSplits + 1) * (j + 1), uvOut);
                }
                uv[i * segmentVertexCount + detailSplits * 2 + 2] = new Vector2(spriteRect.xMin + uvW, uvIn);
                uv[i * segmentVertexCount + detailSplits * 2 + 3] = new Vector2(spriteRect.xMin + uvW, uvOut);
            }
        } else {
            // Line spreads the sprite across one slice per segment.
            float uvW = spriteRect.width / segments;

            // For 4 segments across a sprite of width 1, segment 2 spans u 0.5 to 0.75.
            if (dividedSegments) {
                float uvIn = invert ? spriteRect.yMax : spriteRect.yMin;
                float uvOut = invert ? spriteRect.yMin : spriteRect.yMax;
                for (int i = 0; i < segments; i++) {
                    uv[i * segmentVertexCount + 0] = new Vector2(spriteRect.xMin + uvW * i, uvIn);
                    uv[i * segmentVertexCount + 1] = new Vector2(spriteRect.xMin + uvW * i, uvOut);
                    for (int j = 0; j < detailSplits; j++) {
                        uv[i * segmentVertexCount + 2 + j * 2 + 0] = new Vector2(spriteRect.xMin + uvW * i + uvW / (detailSplits + 1) * (j + 1), uvIn);
                        uv[i * segmentVertexCount + 2 + j * 2 + 1] = new Vector2(spriteRect.xMin + uvW * i + uvW / (detailSplits + 1) * (j + 1), uvOut);
                    }
                    uv[i * segmentVertexCount + detailSplits * 2 + 2] = new Vector2(spriteRect.xMin + uvW * i + uvW, uvIn);
                    uv[i * segmentVertexCount + detailSplits * 2 + 3] = new Vector2(spriteRect.xMin + uvW * i + uvW, uvOut);
                }
            } else {
                // Shared pairs sit on segment boundaries, so pair i takes xMin + uvW × i, up to
                // the far edge.
                for (int i = 0; i < segments + 1; i++) {
                    uv[i * 2] = new Vector2(spriteRect.xMin + uvW * i, invert ? spriteRect.yMax : spriteRect.yMin);
                    uv[i * 2 + 1] = new Vector2(spriteRect.xMin + uvW * i, invert ? spriteRect.yMin : spriteRect.yMax);
                }
            }
        }

        mesh.uv = uv;
    }
}
