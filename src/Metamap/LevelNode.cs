/*
 * Drives the per-frame look of one node on the holo map. Update picks a state in priority order
 * (selected, far ring, locked, next to a selected node, normal) and eases the node's height,
 * material colours, edge and building "_Fade" values toward that state's targets. Easing uses
 * unscaledDeltaTime, so nodes keep animating when time scale is zero. The connected flag is set in
 * Update when any linked node is selected and cleared again in LateUpdate, so it is recomputed
 * every frame. Level data is read live from the session save through locationID and levelIndex.
 */
namespace Metamap
{
    using System;
    using System.Collections.Generic;
    using RENDAREN;
    using MeshGenerator;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One visual target for a node: the local y height plus the area and border colours that
    /// SetColorsLerp eases toward.
    /// </summary>
    [Serializable]
    public class ColorGroup
    {
        public float heightOffset = 0f;
        public Color areaColor = Color.white;
        public Color borderColor = Color.white;
    }

    

    public class LevelNode : MonoBehaviour
    {
        public CanvasMesh areaMesh;
        public CanvasMesh borderMesh;
        public Image dotImage;
        [HideInInspector]
        public ProceduralMesh baseMesh;
        [HideInInspector]
        public ProceduralMesh fillerMesh;
        [HideInInspector]
        public ProceduralMesh edgeMesh;
        [HideInInspector]
        public ProceduralMesh ringMesh;
        [HideInInspector]
        public ProceduralMesh disabledRingMesh;
        public int layerIndex;
        public int ring;
        public int locationID;
        public int levelIndex;
        public bool isStart;
        public Vector3 worldPosition;
        public Vector3 holoViewCameraPosition;
        [HideInInspector]
        public List<ProceduralMesh> buildings = new List<ProceduralMesh>();
        public List<ProceduralMesh> linkMeshes = new List<ProceduralMesh>();

        /// <summary>
        /// Indexes the current save by locationID and levelIndex, so both fields must be valid for
        /// that save before any level property is read.
        /// </summary>
        public SaveLevel levelData
        {
            get
            {
                return Session.current.save.locations[this.locationID].levels[this.levelIndex];
            }
        }

        public LevelType levelType
        {
            get
            {
                return this.levelData.levelType;
            }
        }

        public bool isGateLevel
        {
            get
            {
                return this.levelType == LevelType.Gate;
            }
        }

        public bool isCoreLevel
        {
            get
            {
                return this.levelType == LevelType.Core;
            }
        }

        /// <summary>
        /// True if any objective is a Depot, false for an empty objective list. The list is scanned
        /// on every read.
        /// </summary>
        public bool isDepotLevel
        {
            get
            {
                for (int i = 0; i < this.levelData.objectives.Count; i++)
                {
                    if (this.levelData.objectives[i].type == LevelObjectiveType.Depot)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool isFuelLevel
        {
            get
            {
                for (int i = 0; i < this.levelData.objectives.Count; i++)
                {
                    if (this.levelData.objectives[i].type == LevelObjectiveType.Fuel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool selected { get; set; }

        private bool connected { get; set; }

        public MetamapHolo map { get; set; }

        private NodeItem _nodeitem;

        public NodeItem nodeItem
        {
            get
            {
                // Uses UnityEngine.Object's bool conversion, so both an unset and a destroyed
                // NodeItem cause a fresh GetComponent lookup.
                if (!this._nodeitem)
                {
                    this._nodeitem = GetComponent<NodeItem>();
                }

                return this._nodeitem;
            }
        }

        /// <summary>
        /// Converts map-space outline points into this node's local space by subtracting its local
        /// x and y. For example, a node at (10, 5) turns vertex (12, 7) into (2, 2). The caller's
        /// array is modified in place and shared by both meshes.
        /// </summary>
        public void SetVertices(Vector2[] vertices)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
            }

            this.areaMesh.points = vertices;
            this.borderMesh.points = vertices;
        }

        void Update()
        {
            if (this.map == null)
            {
                return;
            }
            // Generation rebuilds the map, so nodes skip their visual updates until it finishes.
            if (MetamapHolo.isGenerating)
            {
                return;
            }
            if (this.map.layoutData == null)
            {
                Debug.LogError("Map.LayoutData == NULL");
            }
            if (this.map.layoutData.chapters == null)
            {
                Debug.LogError("Map.LayoutData.chapters == NULL");
            }

            // A node counts as connected when any neighbour it links to is selected. The flag is
            // reset in LateUpdate.
            for (int i = 0; i < this.nodeItem.links.Count; i++)
            {
                if (this.nodeItem.links[i].node.selected)
                {
                    this.connected = true;
                    break;
                }
            }

            if (this.selected)
            {
                this.SetColorsLerp(this.map.layoutData.selectedColor, 10f);
                this.SetEdgeHeight(1f);
                this.SetBuildingsHeight(0.15f, 0.5f);
                this.ringMesh.renderer.enabled = false;
                this.disabledRingMesh.renderer.enabled = true;

            }
            else
            {
                // Future rings are dimmed only while the current ring is below chapters.Count - 3.
                if (Session.current.currentLevel.ring < this.map.layoutData.chapters.Count - 3)
                {
                    // Gate nodes are dimmed one ring later than others. With the current ring at
                    // 2, a normal node on ring 4 is dimmed (2 < 3), but a gate on ring 4 is not (2
                    // < 2 is false).
                    if (this.isGateLevel ? Session.current.currentLevel.ring < this.ring - 2 : Session.current.currentLevel.ring < this.ring - 1)
                    {
                        this.SetColorsLerp(this.map.layoutData.nextChapterColor, 10f);
                        this.SetEdgeHeight(0.2f);
                        foreach (ProceduralMesh mesh in this.linkMeshes)
                        {
                            mesh.renderer.enabled=false;
                        }
                        this.ringMesh.renderer.enabled = true;
                        this.disabledRingMesh.renderer.enabled = false;
                        return;
                    }
                }
                // Locked takes priority over connected, so a locked neighbour of the selected node
                // still looks disabled.
                if (this.nodeItem.locked)
                {
                    this.SetColorsLerp(this.map.layoutData.disabledColor, 10f);
                    this.SetEdgeHeight(0.2f);
                    foreach (ProceduralMesh mesh in this.linkMeshes)
                    {
                        mesh.renderer.enabled = false;
                    }
                    this.ringMesh.renderer.enabled = true;
                    this.disabledRingMesh.renderer.enabled = false;
                    return;
                }
                if (this.connected)
                {
                    this.SetColorsLerp(this.map.layoutData.connectedColor, 10f);
                    this.SetEdgeHeight(0.5f, 5f);
                    this.SetBuildingsHeight(0.2f, 0.125f);
                    this.ringMesh.renderer.enabled = true;
                    this.disabledRingMesh.renderer.enabled = false;
                    return;
                }
                else
                {
                    this.SetColorsLerp(this.map.layoutData.normalColor, 10f);
                    this.SetEdgeHeight(0.2f, 10f);
                    this.SetBuildingsHeight(5f, 1f);
                    this.ringMesh.renderer.enabled = true;
                    this.disabledRingMesh.renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Runs after every Update, so the flag each node computed this frame is cleared before the
        /// next frame recomputes it.
        /// </summary>
        void LateUpdate()
        {
            this.connected = false;
        }

        /// <summary>
        /// Exponential easing: each call moves a fraction dt × speed of the remaining distance. At
        /// 60 fps with speed 10, that is about 0.17 per frame. The node's local y is eased toward
        /// heightOffset as well.
        /// </summary>
        private void SetColorsLerp(ColorGroup colors, float speed = 10f)
        {
            Vector3 pos = this.transform.localPosition;
            pos.y = Mathf.Lerp(pos.y, colors.heightOffset, Time.unscaledDeltaTime * speed);
            this.transform.localPosition = pos;
            this.baseMesh.renderer.material.color = Color.Lerp(this.baseMesh.renderer.material.color, colors.areaColor, Time.unscaledDeltaTime * speed);
            this.edgeMesh.renderer.material.color = Color.Lerp(this.edgeMesh.renderer.material.color, colors.borderColor, Time.unscaledDeltaTime * speed);
        }

        /// <summary>
        /// Eases the edge material's "_Fade" value toward t.
        /// </summary>
        private void SetEdgeHeight(float t, float speed = 4.5f)
        {
            this.edgeMesh.renderer.material.SetFloat("_Fade", Mathf.Lerp(this.edgeMesh.renderer.sharedMaterial.GetFloat("_Fade"), t, Time.unscaledDeltaTime * speed));
        }

        /// <summary>
        /// Eases every building's "_Fade" value toward height. The default speed of 0.25 is slow,
        /// while the normal state uses speed 1 to raise buildings toward 5.
        /// </summary>
        private void SetBuildingsHeight(float height, float speed = 0.25f)
        {
            for (int i = 0; i < this.buildings.Count; i++)
            {
                this.buildings[i].renderer.material.SetFloat("_Fade", Mathf.Lerp(this.buildings[i].renderer.material.GetFloat("_Fade"), height, speed * Time.unscaledDeltaTime));
            }
        }
    }
}
