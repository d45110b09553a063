/*
 * Builds the geometry for one city zone under this object, using the zone's corner polygon and
 * biome. A zone becomes either a multi-storey building or a flat park or empty lot with a layered
 * fence. The building has street-level walls, trims and storefront pieces, upper storeys with
 * window slots and props, floating text, a roof, colliders and triggers. Build chooses the path by
 * zone type and skips special zones. BuildUrban stacks meshes upward, carrying a running yOffset
 * from the street level through each upper storey to the roof. Both paths end with
 * BuildInternalTrigger, and almost every size and choice is drawn from Unity's shared Random
 * state, so adding, removing or reordering a roll changes everything generated after it.
 */
using MapGenerator;
using System.Collections.Generic;
using UnityEngine;

public class BuildingFace : MonoBehaviour
{
  enum StreetLevelType
  {
    StoreFront,
    Apartment,
    Modern
  }

  /// <summary>
  /// Facing vector passed to BuildingFactory.BuildArc and drawn by OnDrawGizmos; within this class
  /// it is only read.
  /// </summary>
  Vector3 normal;
  Transform propContainer;
  Transform propModelContainer;  

  /// <summary>
  /// BuildUrban replaces this list with a new one on each call and adds one marker per eligible
  /// street-level wall. The marker GameObjects are created at world positions with no parent, so
  /// this list is the only link to them.
  /// </summary>
  public List<Transform> wallTurretHints;

  /// <summary>
  /// Generates a whole building in fixed order: street walls, footer and trim; per-wall storefront
  /// props; text floaters; upper storeys; roof-height collider; corner capsules; roof; ground area.
  /// It then hides every renderer. verts, the inflated footprint, is shared by every ring mesh, and
  /// yOffset holds the height reached so far, so the roof and collider sit on top of the last
  /// storey.
  /// </summary>
  void BuildUrban(CityGenerator.BuildingZone zone, LevelBiome biome)
  {
    // Tries to put prefabs from the list onto free window planes. Each success removes its plane
    // from targets, and because List is a reference type that also shrinks the caller's list.
    void BuildWindowProps(WindowProp[] prefabs, float frequency, List<WindowPlane> targets, int attempts)
    {
      if (prefabs.Length > 0 && targets.Count > 0)
      {
        // The try budget is fixed from the starting count, so removals do not shorten it. For
        // example, 5 planes with attempts 2 give 10 tries however many succeed.
        for (int attempt = targets.Count * attempts; attempt > 0; attempt--)
        {
          // Each try is skipped with probability 1 - frequency, so a frequency of 0.3 skips about
          // 70% of tries and a frequency of 1 or more skips none.
          if (Random.value > frequency)
          {
            continue;
          }

          int next = Random.Range(0, prefabs.Length);

          if (prefabs[next] == null)
          {
            continue;
          }

          // Stops once every plane has been filled, so an empty list is never indexed.
          if (targets.Count <= 0)
          {
            break;
          }

          int item = Random.Range(0, targets.Count);

          if (targets[item].propObject != null)
          {
            continue;
          }

          // extents is half the box size, so this compares half the prop's width against the full
          // plane width. A prop 1.6 wide (extents 0.8) fits any plane wider than 0.8.
          if (prefabs[next].boundingBox.extents.x < targets[item].width)
          {
            targets[item].propObject = Instantiate(prefabs[next], targets[item].transform);
            targets[item].propObject.transform.localPosition = Vector3.zero;
            targets[item].propObject.transform.localRotation = Quaternion.identity;

            // When the spacing test fails, the clone is destroyed and the plane is cleared, so a
            // later try can still use it. Unity's Destroy takes effect at the end of the frame.
            if (!targets[item].propObject.TestSpacing())
            {
              Destroy(targets[item].propObject.gameObject);
              targets[item].propObject = null;
            }
            else
            {
              targets.RemoveAt(item);
            }
          }
        }
      }
    }

    wallTurretHints = new List<Transform>();
    // One street-level settings entry is drawn here and used for the footer, walls, trim and all
    // storefront props of every wall.
    LevelBiome.BuildingSettings streetFront = biome.streetLevelBuildingBiomes[Random.Range(0, biome.streetLevelBuildingBiomes.Length)];
    float n = 0;
    // Texture u advances by 0.25 per metre of wall, so a 4 m edge spans one texture repeat.
    float textureTilingIntensity = 0.25f;
    float yOffset = 0;
    GameObject streetLevel = new GameObject("Street Level");
    streetLevel.transform.parent = transform;
    MeshGenerator.ProceduralMesh mesh = streetLevel.AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.material = streetFront.wallMaskable;

    mesh.BeginEditMesh();
    // The street storey reaches streetHeight, so the first upper storey starts at yOffset =
    // streetHeight.
    var streetHeight = GetRangeValue(streetFront.heightRange);
    var footerHeight = Random.Range(0.1f, .5f);
    yOffset += streetHeight;
    List<Vector3> verts = new List<Vector3>();

    // Inflate Corners
    for (int i = 0; i < zone.corners.Length; i++)
    {
      // Each corner adds two points: the corner itself and a point 0.1 along its outgoing edge. A
      // 4-corner footprint becomes 8 verts, and every ring mesh below is built from this doubled
      // list.
      int j = (i + 1) % zone.corners.Length;
      var direction = zone.corners[j] - zone.corners[i];

      verts.Add(zone.corners[i]);
      verts.Add(zone.corners[i] + direction.normalized * 0.1f);
    }

    Color color = biome.GetBuildingColor();

    // Vertex 2i is the bottom of point i (at footerHeight) and 2i+1 is its top (at streetHeight).
    // n keeps adding edge lengths so texture u runs on around the building without a seam.
    for (int i = 0; i < verts.Count; i++)
    {
      mesh.AddVertex(verts[i] + Vector3.up * footerHeight, Vector3.one, new Vector2(n, 0), color);
      mesh.AddVertex(verts[i] + Vector3.up * streetHeight, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), color);
      n = n + textureTilingIntensity * Vector3.Distance(verts[i], verts[(i + 1) % verts.Count]);
    }
    for (int i = 0; i < verts.Count; i++)
    {
      int j = (i + 1) % verts.Count;
      // The two triangles join point i to the next point j as one quad, and the modulo wraps the
      // last point back to the first to close the ring.
      mesh.AddTriangles(new int[3] { i * 2, (i * 2 + 1), (j * 2 + 1) });
      mesh.AddTriangles(new int[3] { i * 2, (j * 2 + 1), (j * 2) });
    }

    mesh.EndEditMesh();

    // The footer runs from the ground up to footerHeight, just under the street wall. It uses the
    // same vertex layout, but n keeps growing from where the street wall ended instead of
    // restarting at zero.
    mesh = new GameObject("Footer").AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.transform.parent = transform;
    mesh.material = streetFront.footer;
    mesh.BeginEditMesh();
    for (int i = 0; i < verts.Count; i++)
    {
      mesh.AddVertex(verts[i], Vector3.one, new Vector2(n, 0), color);
      mesh.AddVertex(verts[i] + Vector3.up * footerHeight, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), color);
      n = n + textureTilingIntensity * Vector3.Distance(verts[i], verts[(i + 1) % verts.Count]);
    }
    for (int i = 0; i < verts.Count; i++)
    {
      int j = (i + 1) % verts.Count;
      mesh.AddTriangles(new int[3] { i * 2, (i * 2 + 1), (j * 2 + 1) });
      mesh.AddTriangles(new int[3] { i * 2, (j * 2 + 1), (j * 2) });
    }
    mesh.EndEditMesh();
    bool cornerTrimming = UnityEngine.Random.Range(0f, 1f) < streetFront.cornerTrimmingProbability;
    bool cornerTrimSmoothing = UnityEngine.Random.Range(0f, 1f) < streetFront.cornerTrimSmoothingProbability;
    var cornerTrimThickness = GetRangeValue(streetFront.cornerTrimThickness0);
    var cornerTrimThickness2 = GetRangeValue(streetFront.cornerTrimThickness1);
    var cornerTrimBottomThickness = GetRangeValue(streetFront.cornerTrimBottomThickness);
    var cornerTrimTopThickness = GetRangeValue(streetFront.cornerTrimTopThickness);
    var cornerTrimComplexity = (int)GetRangeValue(streetFront.cornerTrimComplexity);
    var windowHeight = GetRangeValue(streetFront.windowHeightRange);
    var heightMin = GetRangeValue(streetFront.heightRange);

    // Doors are 2.5 to 3.25 tall and arches 3 to 3.6. Random.Range with floats can return either
    // end value.
    float doorHeight = Random.Range(2.5f, 3.25f);
    float archHeight = Random.Range(3f, 3.6f);
    // The result is thrown away, but the call still advances the shared random state that every
    // later roll depends on.
    Random.Range(0f, 1f);

    var storyTopTrimProbability = streetFront.storyTopTrimProbability;
    var storyTopTrimThickness = GetRangeValue(streetFront.storyTopTrimThickness);
    var storyTopTrimDepth = GetRangeValue(streetFront.storyTopTrimDepth);
    var storyTopTrimComplexity = GetRangeValue(streetFront.storyTopTrimComplexity);

    bool insetBorders = UnityEngine.Random.Range(0f, 1f) < streetFront.windowBorderProbability;
    var windowBorderComplexity = Mathf.CeilToInt(GetRangeValue(streetFront.windowBorderComplexity));
    var windowBottomBorderSize = GetRangeValue(streetFront.windowBottomBorderSize);
    var windowTopBorderSize = GetRangeValue(streetFront.windowTopBorderSize);
    var windowSideBorderSize = GetRangeValue(streetFront.windowSideBorderSize) * 0.5f;
    var windowArcScaling = GetRangeValue(streetFront.windowArcScaling);

    // The storefront window bottom sits between 0.3 and 0.68 above the ground.
    var bottomSizeStreet = 0.3f + Random.Range(0, 1f) * 0.38f;
    var frontDepth = GetRangeValue(streetFront.windowSlotDepthRange);

    // This draws its own roll of the border complexity range, separate from windowBorderComplexity
    // above. Only a draw above 3 turns on the arch-topped storefront openings.
    bool complexOpenings = GetRangeValue(streetFront.windowBorderComplexity) > 3;
    // Sunshades can only appear when complexOpenings is false, and then on a coin flip. The two
    // features never share a storefront.
    bool sunshades = !complexOpenings && Random.Range(0f, 1f) > 0.5f;
    float sunshadeFat = Random.Range(1f, 1.55f);

    // The int overload excludes its maximum, so the index is 0, 1 or 2.
    int storedSunshadeIndex = Random.Range(0, 3);

    // The count is no longer used (it repeated the wall props); the roll keeps the random sequence.
    int floorCount = zone.forceLow ? 0 : (int)GetRangeValue(streetFront.storyCount);

    StorefrontWindowDecal storeDecal = null;

    // Random.Range(0, 100) gives 0..99, so values 11..99 (89%) start the building with a
    // storefront decal.
    if (Random.Range(0, 100) > 10)
    {
      storeDecal = streetFront.GetStorefrontDecal(); 
    }

    int randomCrowning = Random.Range(0, 2);

    // detail color
    Color detailColor = biome.GetDetailColor(true);

    // grab sunshade material
    Material sunshadeMaterial = streetFront.GetSunShadeMaterial();

    #region Test ground floor building props and emeter trim
    // Lab maps skip all street-level props, turret hints and the street trim ring.
    if (!biome.labMap)
    {
      for (int i = 0; i < zone.corners.Length; i++)
      {
        // Only primary walls that are not flagged to disable street-level content get turret
        // hints, a slot layout and props.
        if (!zone.primaryWalls[i] || zone.disableAllOnStreetLevel[i])
        {
          continue;
        }

        int j = (i + 1) % zone.corners.Length;
        var distance = Vector3.Distance(zone.corners[i], zone.corners[j]);

        if (distance > 3.0f && !zone.isSpecial && !zone.disableAllOnStreetLevel[i])
        {
          Vector3 position = zone.corners[i];
          Vector3 rightEnd = zone.corners[(i + 1) % zone.corners.Length];
          Vector3 direction = (rightEnd - position).normalized;
          position += direction * 0.5f;
          rightEnd -= direction * 0.5f;

          if (Vector3.Distance(position, rightEnd) >= 2.0f)
          {
            // Only walls whose Cross(-direction, up) has a negative z get a hint. For a wall
            // running along +x that cross product is (0,0,-1), so the wall qualifies.
            if (Vector3.Dot(new Vector3(0, 0, 1), Vector3.Cross(-direction, Vector3.up)) < 0)
            {
              // The hint lies at a random point on the edge after 0.5 has been trimmed from each
              // end, and it faces along Cross(-direction, up).
              var lerpPos = Vector3.Lerp(position, rightEnd, Random.value);
              GameObject turretHint = new GameObject("Wall Turret Hint");
              turretHint.transform.position = lerpPos;
              turretHint.transform.rotation = Quaternion.LookRotation(Vector3.Cross(-direction, Vector3.up), Vector3.up);
              wallTurretHints.Add(turretHint.transform);
            }
          }
        }

        var stepping = GetRangeValue(streetFront.storefrontStepping);
        // There are at least 2 slots, so both corner slots exist. Example: a 10 m wall with
        // stepping 1.5 gives 6 slots of about 1.667 m, and a 2 m wall gives 2 slots with nothing
        // between them.
        int slotCount = (int)Mathf.Max(2f, distance / stepping);
        float slotWidth = distance / slotCount;
        // Doors take ceil(1.5..2.5 / slotWidth) slots. With 1.667 m slots a 2.0 roll gives
        // ceil(1.2) = 2 slots.
        int doorSlots = Mathf.CeilToInt(UnityEngine.Random.Range(1.5f, 2.5f) / slotWidth);
        int windowStepping = (int)(GetRangeValue(streetFront.windowSlotWidthRange) / stepping);
        // Example: slotWidth 1.2, stepping 1.25 and a 4.0 roll give (int)(4 / 1.2 * 2 * 1.25) + 1
        // = 8 + 1 = 9 slots.
        int archSlots = (int)(UnityEngine.Random.Range(3f, 6f) / slotWidth * 2f * stepping) + 1;

        // Slot codes are 0 = empty, 1 = door, 2 = arch and 3 = storefront window; the switch below
        // turns runs of equal codes into props.
        int[] layout = new int[slotCount];
        layout[0] = 0;
        layout[layout.Length - 1] = 0;
        bool placedArch = false;
        bool placedDoor = false;

        // Slots 0 and slotCount-1 stay 0 so no prop touches a wall corner; the inner loops advance c
        // themselves, and the outer c++ then skips one more slot.
        for (int c = 1; c < layout.Length - 1; c++)
        {
          int remainingSlots = layout.Length - c;
          // Each else-if draws a new roll. On the first pass the odds are window 50%, door 30%,
          // arch 8% and nothing 12%. The door and arch rolls are still drawn after those props
          // have been placed.
          if (UnityEngine.Random.Range(0f, 1f) > 0.5f) // window
          {
            // Requiring more remaining slots than the run length keeps the run off the last slot.
            // If windowStepping is 0, nothing is written and the slot stays empty.
            if (remainingSlots > windowStepping)
            {
              for (int ws = 0; ws < windowStepping; ws++)
              {
                layout[c] = 3;
                c++;
              }
            }
          }
          else if (UnityEngine.Random.Range(0f, 1f) > 0.4f && !placedDoor)
          {
            if (remainingSlots > doorSlots)
            {
              placedDoor = true;
              for (int ss = 0; ss < doorSlots; ss++)
              {
                layout[c] = 1;
                c++;
              }
            }
          }
          else if (UnityEngine.Random.Range(0f, 1f) > 0.6f && !placedArch)
          {
            // The flag is set before the fit check, so a wall gets only one arch attempt even when
            // the arch does not fit.
            placedArch = true;
            if (remainingSlots > archSlots)
            {
              for (int cr = 0; cr < archSlots; cr++)
              {
                layout[c] = 2;
                c++;
              }
            }
          }
          else
          {
            // Stepping back one slot makes the outer c++ retry the same slot. At c = 1 the Max
            // keeps c at 1, so the c++ moves on and slot 1 stays empty.
            c = Mathf.Max(1, c - 1);
          }
        }


        // Values 61..99 (39%) draw a new sunshade material for this wall. Inside that case, 89%
        // also draw a new decal and crowning, and the rest clear the decal.
        if (UnityEngine.Random.Range(0, 100) > 60)
        {
          sunshadeMaterial = streetFront.GetSunShadeMaterial();
          if (UnityEngine.Random.Range(0, 100) > 10)
          {
            storeDecal = streetFront.GetStorefrontDecal();
            randomCrowning = Random.Range(0, 2);
          }
          else
          {
            storeDecal = null;
          }
        }

        GameObject propRoot = new GameObject("Procedural props");
        propRoot.transform.parent = streetLevel.transform;
        propRoot.transform.position = Vector3.Lerp(zone.corners[i], zone.corners[j], 0.5f);
        // The root sits at the wall's midpoint with local +z along Cross(up, corner j - corner i),
        // the same side the trim rings are pushed out to. Its local x runs along the wall, so
        // props are placed at local x from -distance/2 to +distance/2.
        propRoot.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, -(zone.corners[i] - zone.corners[j]).normalized), Vector3.up);

        // iterate caps the pass at 16 loop turns per wall, and skipping an empty slot counts as a
        // turn.
        for (int c = 1, iterate = 16; c < layout.Length - 1; iterate--)
        {
          if (iterate <= 0)
            break;
          if (layout[c] == 0)
          {
            c++;
            continue;
          }


          int cachedMask = layout[c];
          int sectionOffset = 0;
          int ci = c;
          // A run that is still the same code after 16 steps, with sectionOffset at 15, is dropped
          // by setting its mask to 0. An exception from reading past the end of layout also drops
          // the run.
          int safeZone = 16;
          try
          {
            while (cachedMask == layout[ci])
            {
              safeZone--;
              if (safeZone <= 0)
              {
                cachedMask = 0;
                break;
              }
              ci++;
              sectionOffset++;
            }
          }
          catch
          {
            cachedMask = 0;
          }

          // Example: a run of 3 slots of 1.5 m gives a 4.5 m wide piece.
          float sectionWidth = sectionOffset * slotWidth;
          switch (cachedMask)
          {
            case 1:
              bool awning = UnityEngine.Random.Range(0f, 1f) > 0.5f;
              // The door fills the run's width at the rolled door height. The random roll above
              // decides whether it gets an awning.
              GameObject door = BuildingFactory.BuildDoorCave(
                  sectionWidth,
                  doorHeight,
                  1f,
                  streetFront.wallBase,
                  streetFront.wallHighlight,
                  streetFront.wallHighlight,
                  color,
                  Color.white,
                  Color.white,
                  1f,
                  1f,
                  0.1f,
                  3,
                  0.25f,
                  0.33f,
                  awning);
              door.transform.parent = propRoot.transform;
              // Slot c starts at slotWidth*c measured from the left end (-distance/2); adding
              // half the run width centres the piece on its run.
              door.transform.localPosition = new Vector3(distance * -0.5f + slotWidth * c + sectionWidth * 0.5f, 0f, 0f);
              door.transform.localRotation = Quaternion.identity;
              door.AddComponent<BoxCollider>();
              door.layer = LayerMask.NameToLayer("BuildingProp");
              break;
            case 2:
              // The arch's height factor is a quarter of archHeight, and the returned component's
              // GameObject is what gets positioned.
              GameObject arc = BuildingFactory.BuildArc(
                  sectionWidth,
                  archHeight * 0.25f,
                  heightMin - 0.125f,
                  2,
                  normal,
                  color,
                  detailColor,
                  Vector4.one,
                  streetFront.wallBase,
                  streetFront.wallHighlight,
                  0.05f).gameObject;
              arc.transform.parent = propRoot.transform;
              // Raised to archHeight * 0.75 - 0.15. For archHeight 3.2 that is 2.25 above the
              // root.
              arc.transform.localPosition = new Vector3(distance * -0.5f + slotWidth * c + sectionWidth * 0.5f, archHeight * 0.75f - 0.15f, 0f);
              arc.transform.localRotation = Quaternion.identity;
              // The stencil mask is 80% of the arch height and is moved down by 0.35 * archHeight
              // under the arch, so it covers the opening below it.
              GameObject mask = BuildingFactory.CreateStencilMask(
                  sectionWidth,
                  archHeight * 0.8f);
              mask.transform.parent = arc.transform;
              mask.transform.localPosition = new Vector3(0, archHeight * -0.35f, 0);
              mask.transform.localRotation = Quaternion.identity;
              arc.AddComponent<BoxCollider>();
              arc.layer = LayerMask.NameToLayer("BuildingProp");
              break;
            case 3:
              // Window height is (streetHeight - bottomSizeStreet) * windowHeight. With 4, 0.5 and
              // 0.8 that gives 2.8, sitting on a base 0.5 up.
              GameObject storeFront = BuildingFactory.BuildStoreFrontWindowCave(
                  sectionWidth,
                  (streetHeight - bottomSizeStreet) * windowHeight,
                  frontDepth,
                  streetFront,
                  color,
                  detailColor,
                  null,
                  complexOpenings
                  );
              storeFront.transform.parent = propRoot.transform;
              storeFront.transform.localPosition = new Vector3(distance * -0.5f + slotWidth * c + sectionWidth * 0.5f, bottomSizeStreet, 0f);
              storeFront.transform.localRotation = Quaternion.identity;

              if (complexOpenings)
              {
                GameObject arcObj = BuildingFactory.BuildArc(
                    sectionWidth,
                    (streetHeight - bottomSizeStreet) * windowHeight * 0.25f,
                    (streetHeight - bottomSizeStreet) * windowHeight,
                    frontDepth,
                    normal,
                    color,
                    detailColor,
                    Vector4.one,
                    streetFront.wallBase,
                    streetFront.wallHighlight,
                    0.05f,
                    buildSupports: false).gameObject;

                arcObj.transform.parent = propRoot.transform;
                arcObj.transform.localPosition = new Vector3(distance * -0.5f + slotWidth * c + sectionWidth * 0.5f, 0, 0f);
                arcObj.transform.localRotation = Quaternion.identity;
                // The arch is first positioned locally to line up horizontally, then its world y
                // is fixed to the top of the window minus a quarter of the window height plus
                // 0.01. Only after that is it parented to the storefront, so it keeps that world
                // position.
                var pos = storeFront.transform.position;
                pos.y = streetHeight * windowHeight - (streetHeight - bottomSizeStreet) * windowHeight * 0.25f + 0.01f;
                arcObj.transform.position = pos;
                arcObj.transform.parent = storeFront.transform;
              }
              else if (sunshades && zone.activeWalls[i])
              {
                var sunshade = BuildingFactory.BuildSunShade(
                    sunshadeMaterial,
                    storedSunshadeIndex,
                    sectionWidth,
                    sunshadeFat);
                sunshade.transform.parent = storeFront.transform;
                sunshade.transform.localPosition = new Vector3(0f, heightMin - bottomSizeStreet - 0.33f, 0f);
                sunshade.transform.localRotation = Quaternion.identity;
              }

              if (storeDecal != null)
              {
                // build decal
                GameObject decalObject = new GameObject("StoreFrontWindowDecal");
                MeshGenerator.ProceduralMesh decalMesh = decalObject.AddComponent<MeshGenerator.ProceduralMesh>();
                decalMesh.material = storeDecal.material;
                decalMesh.BeginEditMesh();
                // Wide frames fill the section width and scale the height by aspect, so a 0.5 ×
                // 0.25 frame on a 3 m section gives 3 × 1.5. Tall frames use the window height and
                // derive the width.
                float width = sectionWidth, height = sectionWidth;
                if (storeDecal.frame.width >= storeDecal.frame.height)
                {
                  width = sectionWidth;
                  height = sectionWidth * (storeDecal.frame.height / storeDecal.frame.width);
                }
                else
                {
                  height = (heightMin - bottomSizeStreet) * windowHeight;
                  width = height * (storeDecal.frame.width / storeDecal.frame.height);
                }
                // The left-hand vertices take xMax and the right-hand ones xMin, and v is written
                // as 1 - y. The frame rectangle is therefore mapped mirrored in u and measured
                // from the top in v.
                decalMesh.AddVertex(new Vector3(-width * 0.5f, 0f, 0f), Vector3.back, new Vector2(storeDecal.frame.xMax, 1f - storeDecal.frame.yMax), Color.white);
                decalMesh.AddVertex(new Vector3(-width * 0.5f, height, 0f), Vector3.back, new Vector2(storeDecal.frame.xMax, 1f - storeDecal.frame.yMin), Color.white);
                decalMesh.AddVertex(new Vector3(width * 0.5f, height, 0f), Vector3.back, new Vector2(storeDecal.frame.xMin, 1f - storeDecal.frame.yMin), Color.white);
                decalMesh.AddVertex(new Vector3(width * 0.5f, 0f, 0f), Vector3.back, new Vector2(storeDecal.frame.xMin, 1f - storeDecal.frame.yMax), Color.white);

                // Two triangles over vertices 0–3 form the quad, which has a normal of
                // Vector3.back.
                decalMesh.AddTriangles(new int[6] { 0, 3, 2, 0, 2, 1 });

                decalMesh.EndEditMesh();
                decalObject.transform.parent = storeFront.transform;
                // The decal is set 0.025 in front of the window's back at local z -frontDepth. Its
                // world y is then forced to bottomSizeStreet + 0.1, which is an absolute height
                // and not relative to the storefront.
                decalObject.transform.localPosition = new Vector3(0f, 0f, -frontDepth + 0.025f);
                decalObject.transform.position = new Vector3(decalObject.transform.position.x, bottomSizeStreet + 0.1f, decalObject.transform.position.z);
                decalObject.transform.localRotation = Quaternion.identity;
              }

              break;
          }
          // Skips the run and the slot after it. The layout loop always leaves that slot empty, so
          // a run at c = 2 with length 3 moves c to 6.
          c = c + sectionOffset + 1;

        }
      }

      // The street trim rings the whole building once, after the per-wall loop.
      mesh = new GameObject("Trim").AddComponent<MeshGenerator.ProceduralMesh>();
        mesh.transform.parent = transform;
        mesh.material = streetFront.wallHighlight;
        mesh.BeginEditMesh();
        // The first verts.Count vertices form a cap ring at street height, each pushed out by
        // storyTopTrimDepth along its own edge's Cross(up, edgeDir). For an edge along +x that
        // direction is (0,0,-1).
        for (int v = 0; v < verts.Count; v++)
        {
          Vector3 normal = Vector3.Cross(Vector3.up, (verts[(v + 1) % verts.Count] - verts[v]).normalized);
          mesh.AddVertex(verts[v] + Vector3.up * streetHeight + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), detailColor);
        }
        // Triangulate gets the unpushed footprint, and its indices are used on the pushed cap
        // vertices. This works because both lists have the same length and order.
        mesh.AddTriangles(MeshHelper.Triangulate(verts.ToArray()));

        // After the cap, the band vertices come in bottom/top pairs, from half the trim thickness
        // below street height up to street height.
        for (int v = 0; v < verts.Count; v++)
        {
          Vector3 normal = Vector3.Cross(Vector3.up, (verts[(v + 1) % verts.Count] - verts[v]).normalized);
          mesh.AddVertex(verts[v] + Vector3.up * (streetHeight - storyTopTrimThickness * 0.5f) + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, 0), detailColor);
          mesh.AddVertex(verts[v] + Vector3.up * streetHeight + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), detailColor);
        }
        for (int v = 0; v < verts.Count; v++)
        {
          int v2 = (v + 1) % verts.Count;
          // The band indices are moved past the verts.Count cap vertices that come before them in
          // the mesh.
          mesh.AddTriangles(new int[3] { v * 2 + verts.Count, (v * 2 + 1 + verts.Count), (v2 * 2 + 1 + verts.Count) });
          mesh.AddTriangles(new int[3] { v * 2 + verts.Count, (v2 * 2 + 1 + verts.Count), (v2 * 2 + verts.Count) });
        }
        mesh.EndEditMesh();
    }
    #endregion Test ground floor building props and emeter trim

    #region Floaters

    if (!biome.labMap)
    {
      for (int i = 0; i < zone.corners.Length; i++)
      {
        // Each primary wall has a 12.5% chance of text, and walls shorter than 3 m are skipped
        // next.
        if (!zone.primaryWalls[i] || Random.Range(0f, 1f) > 0.125f)
          continue;
        int j = (i + 1) % zone.corners.Length;
        var distance = Vector3.Distance(zone.corners[i], zone.corners[j]);

        if (distance < 3.0f)
          continue;
        // put a free text mesh object on the surface
        if (biome.textMeshContent.Length > 0 && biome.textMeshFonts.Length > 0)
        {
          // Text is white when the biome lists no colours.
          var colors = biome.textMeshColors.Length == 0 ? Color.white : biome.textMeshColors[UnityEngine.Random.Range(0, biome.textMeshColors.Length)];
          var content = biome.textMeshContent[UnityEngine.Random.Range(0, biome.textMeshContent.Length)];
          Vector3 front = Vector3.Cross(Vector3.down, (zone.corners[j] - zone.corners[i]).normalized);
          // front = Cross(down, edgeDir), which is the opposite of the trim's push direction.
          // Subtracting it places the text 0.1 beyond the trim face, just under the trim.
          Vector3 textPosition = Vector3.Lerp(zone.corners[i], zone.corners[j], 0.5f) + Vector3.up * (streetHeight - storyTopTrimThickness) - front * (0.1f + storyTopTrimDepth);
          var go = new GameObject("Text Mesh");
          go.transform.parent = transform;
          go.transform.position = textPosition;
          go.transform.rotation = Quaternion.LookRotation(front, Vector3.up);
          // The edge length is passed as the last argument to WorldspaceTextMesh.Initialize.
          go.AddComponent<WorldspaceTextMesh>().
            Initialize(content, biome.textMeshFonts[UnityEngine.Random.Range(0, biome.textMeshFonts.Length)],
            colors, Vector3.Distance(zone.corners[i], zone.corners[j]));
        }


      }
    }

    #endregion

    #region Upper Levels
    streetFront = biome.upperLevelBuildingBiomes[Random.Range(0, biome.upperLevelBuildingBiomes.Length)];
    // The rolled story count minus one, so a roll of 1 adds no upper storeys. A forceLow zone gets
    // -1, so the loop does not run and the roof sits on the street level.
    int upperFloorCount = (zone.forceLow ? 0 : (int)GetRangeValue(streetFront.storyCount)) - 1;
    color = biome.GetBuildingColor();
    // All upper storeys share this one height, which includes the zone's additionalHeight. The
    // rerolls below never change it.
    streetHeight = GetRangeValue(streetFront.heightRange);
    streetHeight = streetHeight + zone.additionalHeight;
    bool differentFirst = streetFront.differentFirstStory;
    bool differentTop = streetFront.differentTopStory;

    var storefrontHeight = streetHeight;
    var windowHeightFloor = storefrontHeight * GetRangeValue(streetFront.windowHeightRange);
    var frontDepth2 = GetRangeValue(streetFront.windowSlotDepthRange);
    // Corner trim values are rolled once from the settings drawn just above and are kept for every
    // upper storey, including storeys whose settings are rerolled.
    cornerTrimming = UnityEngine.Random.Range(0f, 1f) < streetFront.cornerTrimmingProbability;
    cornerTrimThickness = GetRangeValue(streetFront.cornerTrimThickness0);
    cornerTrimThickness2 = GetRangeValue(streetFront.cornerTrimThickness1);
    cornerTrimBottomThickness = GetRangeValue(streetFront.cornerTrimBottomThickness);
    cornerTrimTopThickness = GetRangeValue(streetFront.cornerTrimTopThickness);
    cornerTrimComplexity = (int)GetRangeValue(streetFront.cornerTrimComplexity);
    cornerTrimSmoothing = UnityEngine.Random.Range(0f, 1f) < streetFront.cornerTrimSmoothingProbability;

    for (int j = 0; j < upperFloorCount; j++)
    {
      // && binds tighter than ||, so settings are rerolled on storey 0 every time, on storey 1 if
      // differentFirst is set, and on the top storey if differentTop is set. With 4 storeys and
      // both flags set, storeys 0, 1 and 3 get new settings.
      if (j == 1 && differentFirst || j == (upperFloorCount - 1) && differentTop || j == 0)
      {
        // roll new biome
        streetFront = biome.upperLevelBuildingBiomes[Random.Range(0, biome.upperLevelBuildingBiomes.Length)];
        storefrontHeight = streetHeight;
        windowHeightFloor = storefrontHeight * GetRangeValue(streetFront.windowHeightRange);
        frontDepth2 = GetRangeValue(streetFront.windowSlotDepthRange);

        insetBorders = Random.Range(0f, 1f) < streetFront.windowBorderProbability;
        windowBorderComplexity = Mathf.CeilToInt(GetRangeValue(streetFront.windowBorderComplexity));
        windowBottomBorderSize = GetRangeValue(streetFront.windowBottomBorderSize);
        windowTopBorderSize = GetRangeValue(streetFront.windowTopBorderSize);
        windowSideBorderSize = GetRangeValue(streetFront.windowSideBorderSize) * 0.5f;
        windowArcScaling = GetRangeValue(streetFront.windowArcScaling);

        // The result is thrown away, but the roll advances the shared random state.
        Random.Range(0f, 1f);
        storyTopTrimProbability = streetFront.storyTopTrimProbability;
      }

      // default verts
      n = 0;

      // Each storey's wall ring runs from yOffset to yOffset + streetHeight, with the same vertex
      // and triangle layout as the street wall.
      GameObject currentStory = new GameObject("Story_" + j);
      currentStory.transform.parent = transform;
      mesh = currentStory.AddComponent<MeshGenerator.ProceduralMesh>();
      mesh.material = streetFront.wallMaskable;
      mesh.BeginEditMesh();
      for (int i = 0; i < verts.Count; i++)
      {
        mesh.AddVertex(verts[i] + Vector3.up * yOffset, Vector3.one, new Vector2(n, 0), color);
        mesh.AddVertex(verts[i] + Vector3.up * (yOffset + streetHeight), Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), color);
        n = n + textureTilingIntensity * Vector3.Distance(verts[i], verts[(i + 1) % verts.Count]);
      }
      for (int i = 0; i < verts.Count; i++)
      {
        int j2 = (i + 1) % verts.Count;
        mesh.AddTriangles(new int[3] { i * 2, (i * 2 + 1), (j2 * 2 + 1) });
        mesh.AddTriangles(new int[3] { i * 2, (j2 * 2 + 1), (j2 * 2) });
      }

      mesh.EndEditMesh();

      // Outside lab maps, each edge of this storey gets a face root holding corner trim, window
      // slots and props.
      if (!biome.labMap)
      {
        // build cornice / trim
        for (int i = 0; i < zone.corners.Length; i++)
        {
          int i2 = (i + 1) % zone.corners.Length;
          var distance = Vector3.Distance(zone.corners[i], zone.corners[i2]);

          GameObject storyFront = new GameObject("Face Root");
          storyFront.transform.parent = currentStory.transform;
          storyFront.transform.position = Vector3.Lerp(zone.corners[i], zone.corners[i2], 0.5f) + Vector3.up * yOffset + Vector3.up * storefrontHeight * 0.5f;
          // The root is centred on the edge at half the storey's height. It faces Cross(up,
          // edgeDir), the same side as the trim offset.
          storyFront.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.down, (zone.corners[i] - zone.corners[i2]).normalized), Vector3.up);

          if (cornerTrimming)
          {
            // test if we are last vertex to face
            bool condition = false;
            int direction2 = 0;
            // A pylon goes on an edge where primary and non-primary walls meet. direction2 = 1
            // puts it at the root's local +x end, and -1 at the local -x end.
            if (zone.primaryWalls[(i + 1) % zone.corners.Length] && !zone.primaryWalls[i])
            {
              condition = true;
              direction2 = 1;
            }
            else if (zone.primaryWalls[i] && !zone.primaryWalls[(i + 1) % zone.corners.Length])
            {
              condition = true;
              direction2 = -1;
            }
            if (condition)
            {
              GameObject leftCorner = BuildingFactory.BuildSideTrimPylon(streetFront, detailColor, storefrontHeight, 16, cornerTrimThickness, cornerTrimThickness2, cornerTrimBottomThickness, cornerTrimTopThickness,
                                                                        cornerTrimComplexity, cornerTrimSmoothing && cornerTrimComplexity > 4);
              leftCorner.transform.parent = storyFront.transform;
              // Moving down by half the storey height puts the pylon's base at the storey floor,
              // because the root sits at mid-height.
              leftCorner.transform.localPosition = Vector3.right * distance * 0.5f * direction2 + Vector3.up * -storefrontHeight * 0.5f;
              leftCorner.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
            }
          }

          if (distance >= 0.5f)
          {
            // The slot width is capped at 80% of the edge. Example: a 5 m edge with a 1.4 slot
            // gives 3 slots centred at -1.8, -0.4 and 1.0, which leaves 0.8 unused at the +x end.
            float ws = Mathf.Min(GetRangeValue(streetFront.windowSlotWidthRange), distance * 0.8f);
            float windowWidth = ws * GetRangeValue(streetFront.windowWidthRange);
            int modulo = (int)(distance / ws);
            if (modulo < 1)
            {
              continue;
            }

            GameObject lockObject = null;
            for (int k = 0; k < modulo; k++)
            {
              if (k == 0)
              {
                lockObject = BuildingFactory.BuildWindowSlot(streetFront, ws, storefrontHeight, windowWidth, windowHeightFloor, frontDepth2, color, detailColor,
                                                           windowBorderComplexity, windowSideBorderSize, windowSideBorderSize, windowBottomBorderSize, windowBottomBorderSize, windowTopBorderSize,
                                                           windowTopBorderSize * 0.5f, windowArcScaling);
              }
              else
              {
                // Only the first slot is built by the factory. The others are clones of the
                // previous slot, so every window on one face looks the same.
                lockObject = GameObject.Instantiate(lockObject);
              }
              lockObject.transform.parent = storyFront.transform;
              lockObject.transform.localPosition = new Vector3(distance * -0.5f + 0.5f * ws + k * ws, 0f, 0f);
              lockObject.transform.localRotation = Quaternion.identity;
            }

            #region Store Story Props
            // This is nested in the per-edge loop, so only the current edge (when primary) gets
            // its props, once per storey.
            if (streetFront.wallProps != null && streetFront.wallProps.Length > 0)
            {
              for (int wallIndex = 0; wallIndex < zone.corners.Length; wallIndex++)
              {
                if (wallIndex != i || !zone.primaryWalls[wallIndex])
                {
                  continue;
                }

                int j2 = (wallIndex + 1) % zone.corners.Length;

                // Build start
                Vector3 position = zone.corners[wallIndex];
                Vector3 rightEnd = zone.corners[j2];

                {

                  // The edge is split into modulo equal cells, with each prop centred in its cell
                  // at the storey floor. A 5 m edge with 3 cells puts props at 0.83, 2.5 and 4.17
                  // along the edge.
                  distance = Vector3.Distance(position, rightEnd);
                  modulo = (int)(distance / ws);
                  var spaceToMove = distance / modulo;


                  for (int k = 0; k < modulo; k++)
                  {
                    // Each cell gets a prop with probability wallPropFrequency. The prop is
                    // parented to the building after its world pose is set.
                    if (UnityEngine.Random.Range(0f, 1f) < streetFront.wallPropFrequency)
                    {
                      GameObject prop = GameObject.Instantiate(streetFront.wallProps[Random.Range(0, streetFront.wallProps.Length)]);
                      Vector3 toPos = position + (rightEnd - position).normalized * spaceToMove * k + (rightEnd - position).normalized * spaceToMove * 0.5f + Vector3.up * yOffset;
                      prop.transform.position = toPos;
                      prop.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, (rightEnd - position).normalized), Vector3.up);
                      prop.transform.parent = transform;
                    }
                  }
                }
              }
            }

            // place window level props 
            List<WindowPlane> testPlanes = new List<WindowPlane>();
            List<WindowPlane> exclusions = new List<WindowPlane>();
            // The search covers the whole building, not just this storey, and the lists are
            // rebuilt for every edge of every storey. Planes that already hold a prop are skipped
            // inside BuildWindowProps.
            var componentsInChildren = base.GetComponentsInChildren<WindowPlane>();
            for (int planeIndex = 0; planeIndex < componentsInChildren.Length; planeIndex++)
            {
              if (componentsInChildren[planeIndex].story == 0)
              {
                testPlanes.Add(componentsInChildren[planeIndex]);
              }
              else
              {
                exclusions.Add(componentsInChildren[planeIndex]);
              }
            }

            BuildWindowProps(streetFront.storefrontWindowProps, streetFront.storefrontWindowPropFrequency, testPlanes, 2);
            BuildWindowProps(streetFront.storyWindowProps, streetFront.storyWindowPropFrequency, exclusions, 2);
            #endregion
          }
        }
      }

      // Raising yOffset after the storey is built puts the next storey, trim, collider and roof on
      // top of it.
      yOffset += streetHeight;


      if (!biome.labMap)
      {
        // build stengthening trim
        mesh = new GameObject("Trim").AddComponent<MeshGenerator.ProceduralMesh>();
        mesh.transform.parent = transform;
        mesh.material = streetFront.wallHighlight;
        mesh.BeginEditMesh();
        // Same cap-plus-band layout as the street trim, placed at the top of the storey just
        // finished.
        for (int i = 0; i < verts.Count; i++)
        {
          Vector3 normal = Vector3.Cross(Vector3.up, (verts[(i + 1) % verts.Count] - verts[i]).normalized);
          mesh.AddVertex(verts[i] + Vector3.up * yOffset + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), detailColor);
        }
        mesh.AddTriangles(MeshHelper.Triangulate(verts.ToArray()));

        for (int i = 0; i < verts.Count; i++)
        {
          Vector3 normal = Vector3.Cross(Vector3.up, (verts[(i + 1) % verts.Count] - verts[i]).normalized);
          mesh.AddVertex(verts[i] + Vector3.up * (yOffset - storyTopTrimThickness * 0.5f) + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, 0), detailColor);
          mesh.AddVertex(verts[i] + Vector3.up * yOffset + normal * storyTopTrimDepth, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), detailColor);
        }
        for (int i = 0; i < verts.Count; i++)
        {
          int j2 = (i + 1) % verts.Count;
          mesh.AddTriangles(new int[3] { i * 2 + verts.Count, (i * 2 + 1 + verts.Count), (j2 * 2 + 1 + verts.Count) });
          mesh.AddTriangles(new int[3] { i * 2 + verts.Count, (j2 * 2 + 1 + verts.Count), (j2 * 2 + verts.Count) });
        }

        mesh.EndEditMesh();

        #region Upper Level Floaters
        for (int i = 0; i < zone.corners.Length; i++)
        {
          // Upper text chance per primary wall comes from neonTextFrequency, and unlike the street
          // level it is rolled once per storey.
          if (!zone.primaryWalls[i] || Random.Range(0f, 1f) > biome.neonTextFrequency)
            continue;
          int i2 = (i + 1) % zone.corners.Length;
          var distance = Vector3.Distance(zone.corners[i], zone.corners[i2]);

          if (distance < 3.0f)
            continue;
          // put a free text mesh object on the surface
          if (biome.textMeshContent.Length > 0 && biome.textMeshFonts.Length > 0)
          {
            var colors = biome.textMeshColors.Length == 0 ? Color.white : biome.textMeshColors[UnityEngine.Random.Range(0, biome.textMeshColors.Length)];
            var content = biome.textMeshContent[UnityEngine.Random.Range(0, biome.textMeshContent.Length)];
            Vector3 front = Vector3.Cross(Vector3.down, (zone.corners[i2] - zone.corners[i]).normalized);
            // Placed like the street text, but just below the top of the current storey.
            Vector3 textPosition = Vector3.Lerp(zone.corners[i], zone.corners[i2], 0.5f) + Vector3.up * (yOffset - storyTopTrimThickness) - front * (0.1f + storyTopTrimDepth);
            var go = new GameObject("Text Mesh");
            go.transform.parent = transform;
            go.transform.position = textPosition;
            go.transform.rotation = Quaternion.LookRotation(front, Vector3.up);
            go.AddComponent<WorldspaceTextMesh>().
              Initialize(content, biome.textMeshFonts[UnityEngine.Random.Range(0, biome.textMeshFonts.Length)],
              colors, Vector3.Distance(zone.corners[i], zone.corners[i2]));
          }
        }
        #endregion
      }
    }
    #endregion

    #region Collider Trigger
    // The collider mesh is a box over the inflated footprint: a cap at roof height plus walls from
    // the ground to yOffset. It keeps its renderer, which SetRenderers hides at the end.
    var collider = new GameObject("Collider");
    collider.transform.parent = transform;
    mesh = collider.AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.material = Core.Instance.buildingShapeMaterial;

    mesh.BeginEditMesh();
    for (int i = 0; i < verts.Count; i++)
    {
      mesh.AddVertex(verts[i] + Vector3.up * yOffset, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), color);
    }
    mesh.AddTriangles(MeshHelper.Triangulate(verts.ToArray()));
    for (int i = 0; i < verts.Count; i++)
    {
      mesh.AddVertex(verts[i], Vector3.one, new Vector2(n, 0), color);
      mesh.AddVertex(verts[i] + Vector3.up * yOffset, Vector3.one, new Vector2(n, streetHeight * textureTilingIntensity), color);
    }
    for (int i = 0; i < verts.Count; i++)
    {
      int j = (i + 1) % verts.Count;
      mesh.AddTriangles(new int[3] { i * 2 + verts.Count, (i * 2 + 1 + verts.Count), (j * 2 + 1 + verts.Count) });
      mesh.AddTriangles(new int[3] { i * 2 + verts.Count, (j * 2 + 1 + verts.Count), (j * 2 + verts.Count) });
    }
    mesh.EndEditMesh();
    // Uses the mesh held by the object's MeshFilter after EndEditMesh, and it is placed on the
    // BuildingCollider layer.
    MeshCollider mc = collider.AddComponent<MeshCollider>();
    mc.sharedMesh = collider.GetComponent<MeshFilter>().sharedMesh;
    collider.layer = LayerMask.NameToLayer("BuildingCollider");
    #endregion 

    #region Bounds testing
    for (int i = 0; i < zone.corners.Length; i++)
    {
      // Adding the length back makes the previous index wrap. For i = 0 with 5 corners, C#'s -1 %
      // 5 = -1, so (-1 + 5) % 5 = 4.
      int modIndex = (((i - 1) % zone.corners.Length) + zone.corners.Length) % zone.corners.Length;
      int j = (i + 1) % zone.corners.Length;

      // A corner gets a capsule when its own wall is non-primary and at least one neighbouring
      // wall, previous or next, is also non-primary.
      if (!zone.primaryWalls[i] && (zone.primaryWalls[modIndex] == false || zone.primaryWalls[j] == false))
      {
        GameObject trigger = new GameObject("Corner collider " + i);
        CapsuleCollider capsule = trigger.AddComponent<CapsuleCollider>();
        capsule.height = 10f;
        capsule.radius = 1f;
        trigger.layer = LayerMask.NameToLayer("BuildingCollider");
        // Corners are treated as offsets from this object's position. Parenting after positioning
        // keeps the world position.
        capsule.transform.position = transform.position + zone.corners[i];
        capsule.transform.parent = transform;
        CityGenerator.current.RemoveTempObject(trigger);
      }
    }
    #endregion

    #region Roof
    GameObject roof = BuildingFactory.BuildRoof(streetFront, zone);
    roof.transform.parent = transform;
    // The roof is built from the settings last used, which for a building with upper storeys are
    // the top storey's settings, and is lifted to the final yOffset.
    roof.transform.localPosition = new Vector3(0, yOffset, 0);
    #endregion

    #region Test Addition of ground level detail
    mesh = new GameObject("Restricted Area").AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.transform.parent = transform;
    mesh.material = Core.Instance.restrictedAreaMaterial;

    mesh.BeginEditMesh();
    for (int i = 0; i < verts.Count; i++)
    {
      // Ground polygon under the inflated footprint, with UVs taken from world-plane x and z so
      // the texture tiles at one repeat per metre.
      mesh.AddVertex(verts[i], Vector3.up, new Vector2(verts[i].x, verts[i].z), Color.white);
    }
    mesh.AutoTriangulate();
    mesh.EndEditMesh();
    #endregion Test Addition of ground level detail

    // Hides every renderer under this object, including walls, props, decals, roof and collider
    // mesh. A caller must call SetRenderers(true) to show the building.
    SetRenderers(false);
    BuildInternalTrigger(new List<Vector3>(zone.corners));
  }

  /// <summary>
  /// Flat lot: a slightly raised ground polygon with a fence, small corner capsules and the
  /// teleport trigger ring. Parks use the grass material and every other zone type uses the
  /// empty-zone material.
  /// </summary>
  void BuildOpenSpace(CityGenerator.BuildingZone zone, LevelBiome biome)
  {
    Material material = zone.zoneType == CityGenerator.BuildingZone.ZoneType.Park ? biome.grassMaterial : biome.emptyZoneMaterial;
    // Lifts the plane 0.01 to 0.02 above the ground.
    float h = UnityEngine.Random.Range(0.01F, 0.02F);
    GameObject emptyZoneObject = new GameObject("Empty zone: " + zone.zoneType);
    // The second argument, true, keeps world position, so the lot mesh lives under the shared
    // otherObjects root and not under this object.
    emptyZoneObject.transform.SetParent(Game.Instance.otherObjects, true);
    MeshGenerator.ProceduralMesh mesh = emptyZoneObject.AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.material = material;

    // build main mesh
    mesh.BeginEditMesh();

    // build upper geometry
    for (int i = 0; i < zone.corners.Length; i++)
    {
      mesh.AddVertex(zone.corners[i] + UnityEngine.Vector3.up * h, UnityEngine.Vector3.up, new UnityEngine.Vector2(zone.corners[i].x, zone.corners[i].z), UnityEngine.Color.white);
    }
    mesh.AutoTriangulate();

    mesh.EndEditMesh();

    // build fence
    BuildFence(zone, biome);
    // build catches on corners
    for (int i = 0; i < zone.corners.Length; i++)
    {
      GameObject trigger = new GameObject("Corner collider " + i);
      CapsuleCollider capsule = trigger.AddComponent<CapsuleCollider>();
      capsule.height = 2f;
      capsule.radius = 0.25f;
      trigger.layer = LayerMask.NameToLayer("BuildingCollider");
      capsule.transform.position = transform.position + zone.corners[i];
      capsule.transform.parent = transform;
    }

    // create teleport trigger volume
    BuildInternalTrigger(new List<Vector3>(zone.corners));
  }

  /// <summary>
  /// Stacks the fence parts on top of each other. Each part has an outer wall, an inner wall and a
  /// flat top band, and at the end one collider covers the full stacked height.
  /// </summary>
  void BuildFence(CityGenerator.BuildingZone zone, LevelBiome biome, bool openArea = false)
  {
    // h is the base height of the current part. It grows by each part's height, so part 2 starts
    // where part 1 ended.
    float h = 0;


    GameObject container = new GameObject("Fence");
    container.transform.SetParent(Game.Instance.otherObjects, true);

    // pick and build side
    LevelBiome.FenceSettings settings;
    if (zone.zoneType == CityGenerator.BuildingZone.ZoneType.Park)
    {
      settings = biome.parkFences[UnityEngine.Random.Range(0, biome.parkFences.Length)];
    }
    else
    {
      settings = biome.emptyZoneFences[UnityEngine.Random.Range(0, biome.emptyZoneFences.Length)];
    }

    MeshGenerator.ProceduralMesh mesh;
    // Width and height are rolled per part from each part's x..y range.
    for (int i = 0; i < settings.parts.Length; i++)
    {
      float width = UnityEngine.Random.Range(settings.parts[i].width.x, settings.parts[i].width.y);
      float height = UnityEngine.Random.Range(settings.parts[i].height.x, settings.parts[i].height.y);

      GameObject cap = new GameObject("Fence Top " + i);
      GameObject objOuter = new GameObject("Outer " + i);
      GameObject objInner = new GameObject("Inner " + i);


      cap.transform.parent = container.transform;
      objOuter.transform.SetParent(Game.Instance.otherObjects, true);
      objInner.transform.SetParent(Game.Instance.otherObjects, true);

      // Build outer
      mesh = objOuter.AddComponent<MeshGenerator.ProceduralMesh>();
      mesh.material = settings.parts[i].material;
      mesh.BeginEditMesh();

      // The first pass adds the bottom ring (indices 0..N-1) and the second adds the top ring
      // (N..2N-1). u is the distance walked along the edges and v is the height.
      for (int n = 0; n < 2; n++)
      {
        float xPos = 0;
        for (int j = 0; j < zone.corners.Length; j++)
        {
          int modIndex = (((j - 1) % zone.corners.Length) + zone.corners.Length) % zone.corners.Length;
          int j2 = (j + 1) % zone.corners.Length;

          Vector3 dir1 = (zone.corners[j] - zone.corners[modIndex]).normalized;
          Vector3 dir2 = (zone.corners[j2] - zone.corners[j]).normalized;
          Vector3 cross1 = Vector3.Cross(Vector3.up, dir1);
          Vector3 cross2 = Vector3.Cross(Vector3.up, dir2);
          Vector3 dirMid = (cross1 + cross2).normalized;
          // Adjacent edge normals that are parallel give a scale of 1. Perpendicular ones give
          // 1.41, close to √2, so the offset band keeps about its width around a right-angle
          // corner.
          float scale = Mathf.Lerp(1.0f, 1.41f, 1 - Mathf.Abs(Vector3.Dot(cross1, cross2)));
          if (n == 0)
          {
            mesh.AddVertex(zone.corners[j] + dirMid * 0.5f * scale * width + Vector3.up * (h), dirMid, new Vector2(xPos, 0), Color.black);
          }
          else
          {
            mesh.AddVertex(zone.corners[j] + dirMid * 0.5f * scale * width + Vector3.up * (height + h), dirMid, new Vector2(xPos, height), Color.white);
          }

          xPos = xPos + Vector3.Distance(zone.corners[j], zone.corners[j2]);
        }
      }
      for (int j = 0; j < zone.corners.Length; j++)
      {
        // Each edge gets one quad from bottom j, top j, top j+1 and bottom j+1, and the last edge
        // wraps back to corner 0.
        mesh.AddTriangles(new int[3] { j, j + zone.corners.Length, ((j + 1) % zone.corners.Length) + zone.corners.Length });
        mesh.AddTriangles(new int[3] { j, ((j + 1) % zone.corners.Length) + zone.corners.Length, (j + 1) % zone.corners.Length });
      }

      mesh.EndEditMesh();

      // build inner
      mesh = objInner.AddComponent<MeshGenerator.ProceduralMesh>();
      mesh.material = settings.parts[i].material;
      mesh.BeginEditMesh();

      for (int n = 0; n < 2; n++)
      {
        float xPos = 0;
        // The inner ring is built in reverse corner order and offset along -dirMid, so its quads
        // face the opposite way from the outer wall.
        for (int j = zone.corners.Length - 1; j > -1; j--)
        {
          int modIndex = (j - 1 < 0 ? zone.corners.Length - 1 : j - 1);
          int j2 = (j + 1) % zone.corners.Length;

          Vector3 dir1 = (zone.corners[j] - zone.corners[modIndex]).normalized;
          Vector3 dir2 = (zone.corners[j2] - zone.corners[j]).normalized;
          Vector3 cross1 = Vector3.Cross(Vector3.up, dir1);
          Vector3 cross2 = Vector3.Cross(Vector3.up, dir2);
          Vector3 dirMid = (cross1 + cross2).normalized;

          float scale = Mathf.Lerp(1.0f, 1.41f, 1 - Mathf.Abs(Vector3.Dot(cross1, cross2)));

          if (n == 0)
          {
            mesh.AddVertex(zone.corners[j] - dirMid * 0.5f * scale * width + Vector3.up * (h), -dirMid, new Vector2(xPos, 0), Color.black);
          }
          else
          {
            mesh.AddVertex(zone.corners[j] - dirMid * 0.5f * scale * width + Vector3.up * (height + h), dirMid, new Vector2(xPos, height), Color.white);
          }

          xPos = xPos + Vector3.Distance(zone.corners[j], zone.corners[j2]);
        }
      }

      for (int j = 0; j < zone.corners.Length; j++)
      {
        mesh.AddTriangles(new int[3] { j, j + zone.corners.Length, ((j + 1) % zone.corners.Length) + zone.corners.Length });
        mesh.AddTriangles(new int[3] { j, ((j + 1) % zone.corners.Length) + zone.corners.Length, (j + 1) % zone.corners.Length });
      }
      mesh.EndEditMesh();

      // build cap
      mesh = cap.AddComponent<MeshGenerator.ProceduralMesh>();
      mesh.material = settings.parts[i].material;
      mesh.BeginEditMesh();

      // The top band joins the ring offset along +dirMid (indices 0..N-1) with the ring offset
      // along -dirMid (N..2N-1), both at the part's top. Its UVs come from world x and z.
      for (int n = 0; n < 2; n++)
      {
        for (int j = 0; j < zone.corners.Length; j++)
        {
          int modIndex = j - 1 < 0 ? zone.corners.Length - 1 : j - 1;
          int j2 = (j + 1) % zone.corners.Length;

          Vector3 dir1 = (zone.corners[j] - zone.corners[modIndex]).normalized;
          Vector3 dir2 = (zone.corners[j2] - zone.corners[j]).normalized;
          Vector3 cross1 = Vector3.Cross(Vector3.up, dir1);
          Vector3 cross2 = Vector3.Cross(Vector3.up, dir2);
          Vector3 dirMid = (cross1 + cross2).normalized;

          float scale = Mathf.Lerp(1.0f, 1.41f, 1 - Mathf.Abs(Vector3.Dot(cross1, cross2)));
          if (n == 0)
          {
            mesh.AddVertex(zone.corners[j] + dirMid * 0.5f * scale * width + Vector3.up * (height + h), Vector3.up, new Vector2((zone.corners[j] + dirMid * 0.5f * scale * width).x, (zone.corners[j] + dirMid * 0.5f * scale * width).z), Color.white);
          }
          else
          {
            mesh.AddVertex(zone.corners[j] - dirMid * 0.5f * scale * width + Vector3.up * (height + h), Vector3.up, new Vector2((zone.corners[j] - dirMid * 0.5f * scale * width).x, (zone.corners[j] - dirMid * 0.5f * scale * width).z), Color.white);
          }
        }
      }

      for (int j = 0; j < zone.corners.Length; j++)
      {
        mesh.AddTriangles(new int[3] { j, j + zone.corners.Length, ((j + 1) % zone.corners.Length) + zone.corners.Length });
        mesh.AddTriangles(new int[3] { j, ((j + 1) % zone.corners.Length) + zone.corners.Length, (j + 1) % zone.corners.Length });
      }

      mesh.EndEditMesh();

      h += height;
    }


    // build collider
    GameObject collider = new GameObject("Collider");
    mesh = collider.AddComponent<MeshGenerator.ProceduralMesh>();
    mesh.material = Core.Instance.buildingShapeMaterial;

    mesh.BeginEditMesh();
    // The collider is a cap at 0.1 plus walls from the ground to h, the total fence height after
    // all parts.
    for (int i = 0; i < zone.corners.Length; i++)
    {
      mesh.AddVertex(zone.corners[i] + Vector3.up * 0.1f, Vector3.one, new Vector2(0, 0), Color.white);
    }
    mesh.AddTriangles(MeshHelper.Triangulate(zone.corners));

    for (int i = 0; i < zone.corners.Length; i++)
    {
      mesh.AddVertex(zone.corners[i], Vector3.one, new Vector2(0, 0), Color.white);
      mesh.AddVertex(zone.corners[i] + Vector3.up * h, Vector3.one, new Vector2(0, 0), Color.white);
    }
    for (int i = 0; i < zone.corners.Length; i++)
    {
      int j = (i + 1) % zone.corners.Length;
      mesh.AddTriangles(new int[3] { i * 2 + zone.corners.Length, (i * 2 + 1 + zone.corners.Length), (j * 2 + 1 + zone.corners.Length) });
      mesh.AddTriangles(new int[3] { i * 2 + zone.corners.Length, (j * 2 + 1 + zone.corners.Length), (j * 2 + zone.corners.Length) });
    }
    mesh.EndEditMesh();
    MeshCollider mc = collider.AddComponent<MeshCollider>();
    mc.sharedMesh = collider.GetComponent<MeshFilter>().sharedMesh;
    // The collider keeps the mesh it has already been given. The rendering components are removed
    // when Unity runs the deferred Destroy at the end of the frame.
    Destroy(mc.GetComponent<MeshGenerator.ProceduralMesh>());
    Destroy(mc.GetComponent<MeshRenderer>());
    Destroy(mc.GetComponent<MeshFilter>());
    collider.layer = LayerMask.NameToLayer("BuildingCollider");
  }

  /// <summary>
  /// Puts one trigger box on each footprint edge, on the BuildingTeleporter layer, all grouped
  /// under one child object.
  /// </summary>
  void BuildInternalTrigger(List<Vector3> corners)
  {
    GameObject internalTrigger = new GameObject("Teleport Trigger");
    internalTrigger.transform.parent = transform;

    for (int i = 0; i < corners.Count; i++)
    {
      int i2 = (i + 1) % corners.Count;
      Vector3 lerp = Vector3.Lerp(corners[i], corners[i2], 0.5f);
      float dist = (corners[i] - corners[i2]).magnitude;
      GameObject wallPart = new GameObject("Trigger part");
      wallPart.transform.position = lerp;
      // The box faces Cross(edge, up), the side opposite the trim and prop roots.
      wallPart.transform.rotation = Quaternion.LookRotation(Vector3.Cross(corners[i2] - corners[i], Vector3.up), Vector3.up);
      BoxCollider triggerVolume = wallPart.AddComponent<BoxCollider>();
      // The box is 3 tall and 1 deep, centred 1 unit forward, so it covers 0.5 to 1.5 off the
      // wall. It is 0.75 shorter than the edge, which leaves 0.375 free at each end; a 6 m edge
      // gives a 5.25 m box.
      triggerVolume.size = new Vector3(dist - 0.75f, 3f, 1f);
      triggerVolume.center = new Vector3(0, 0, 1f);
      triggerVolume.isTrigger = true;
      wallPart.layer = LayerMask.NameToLayer("InsideBuildingTeleporter");
      wallPart.AddComponent<BuildingTeleporter>();
      wallPart.transform.parent = internalTrigger.transform;
    }
  }

  Vector3 GetFromNode(Vector4 n)
  {
    // The w component is dropped.
    return new Vector3(n.x, n.y, n.z);
  }

  /// <summary>
  /// Sets enabled on every Renderer in this object's hierarchy. With no argument this hides the
  /// building.
  /// </summary>
  public void SetRenderers(bool state = false)
  {
    Renderer[] rend = GetComponentsInChildren<Renderer>();
    for (int i = 0; i < rend.Length; i++)
    {
      rend[i].enabled = state;
    }
  }

  /// <summary>
  /// Entry point: special zones build nothing. Park and Empty zones get an open lot, and every
  /// other zone type, including ones not listed, gets a full building.
  /// </summary>
  internal void Build(CityGenerator.BuildingZone zone)
  {
    if(zone.isSpecial)
    {
      return;
    }
    LevelBiome biome = zone.biome;
    // This draw only advances the shared random state before the builders run; changing it shifts
    // every later roll.
    LevelBiome.BuildingSettings subType = biome.streetLevelBuildingBiomes[UnityEngine.Random.Range(0, biome.streetLevelBuildingBiomes.Length)];

    switch (zone.zoneType)
    {
      case CityGenerator.BuildingZone.ZoneType.Urban:
      case CityGenerator.BuildingZone.ZoneType.Suburban:
      case CityGenerator.BuildingZone.ZoneType.Residential:
      case CityGenerator.BuildingZone.ZoneType.Industrial:
      default:
        // build walls etc
        BuildUrban(zone, biome);
        break;
      case CityGenerator.BuildingZone.ZoneType.Park:
      case CityGenerator.BuildingZone.ZoneType.Empty:
        BuildOpenSpace(zone, biome);
        // build just the plane and fences.
        break;
    }

  }


  void OnDrawGizmos()
  {
    // Draws the facing vector 0.85 long from the object's position, with a 0.2 sphere at its tip.
    Gizmos.DrawLine(transform.position, transform.position + normal * 0.85f);
    Gizmos.DrawSphere(transform.position + normal * 0.85f, 0.2f);
  }

  /// <summary>
  /// Returns a random float between range.x and range.y, where either end can come up. Callers that
  /// cast to int truncate, so a storyCount range of (2,4) gives 2 or 3, and 4 only on an exact roll
  /// of 4.
  /// </summary>
  static float GetRangeValue(Vector2 range)
  {
    return Random.Range(range.x, range.y);
  }
}
