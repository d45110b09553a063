/*
 * Shows a link's enabled mesh only while either end node is selected and neither end is locked,
 * and shows the disabled mesh otherwise. The choice is recomputed every LateUpdate, and the
 * enabled mesh is taken from this GameObject in Start.
 */
namespace Metamap
{
    using MeshGenerator;
    using UnityEngine;

    public class MetamapHoloLink : MonoBehaviour
    {
        private ProceduralMesh enabledMesh;
        public ProceduralMesh disabledMesh;
        public LevelNode a;
        public LevelNode b;
        private void Start()
        {
            this.enabledMesh = GetComponent<ProceduralMesh>();
        }

        private void LateUpdate()
        {
            this.enabledMesh.renderer.enabled = ((this.a.selected || this.b.selected) && !this.a.nodeItem.locked && !this.b.nodeItem.locked);
            this.disabledMesh.renderer.enabled = !this.enabledMesh.renderer.enabled;
        }
    }
}
