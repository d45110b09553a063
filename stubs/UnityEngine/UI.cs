// Stands in for Unity's UI: RectTransform, Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility (UnityEngine), the uGUI widgets
// (UnityEngine.UI) and UnityEngine.EventSystems, as plain holders of what the code sets; events added at run time are real.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }
        internal RectTransform() { }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Vector2 offsetMin { get => anchoredPosition - Vector2.Scale(sizeDelta, pivot); set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); } }
        public Vector2 offsetMax { get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); } }
        internal Vector2 ParentSize => parent is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        public Rect rect
        {
            get
            {
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var s = sizeDelta; var ps = ParentSize; int i = (int)axis;
            s[i] = size - (anchorMax[i] - anchorMin[i]) * ps[i]; sizeDelta = s;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0; bool end = edge == Edge.Top || edge == Edge.Right;
            var amin = anchorMin; var amax = anchorMax; amin[axis] = amax[axis] = end ? 1 : 0; anchorMin = amin; anchorMax = amax;
            var s = sizeDelta; s[axis] = size; sizeDelta = s;
            var p = anchoredPosition; p[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis]; anchoredPosition = p;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax); corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
        public void ForceUpdateRectTransforms() { }
        public static event Action<RectTransform> reapplyDrivenProperties;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int targetDisplay { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { Canvas c = this; foreach (var p in GetComponentsInParent<Canvas>(true)) c = p; return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        /// <summary>
        /// Unlike Unity, where this runs the pending layout and graphic rebuilds, this stub does
        /// nothing. Nothing in it raises willRenderCanvases either, which Unity raises before each
        /// canvas render.
        /// </summary>
        public static void ForceUpdateCanvases() { }
        public static event Action willRenderCanvases;
    }
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white; float m_Alpha = 1f;
        public void SetColor(Color c) => m_Color = c;
        public Color GetColor() => m_Color;
        public void SetAlpha(float a) => m_Alpha = a;
        public float GetAlpha() => m_Alpha;
        public bool cull { get; set; }
        public int materialCount { get; set; }
        /// <summary>
        /// This stub ignores the arguments of SetMaterial, SetTexture, SetMesh and Clear and stores
        /// nothing, and hasMoved is always false. In Unity these set what the renderer draws.
        /// </summary>
        public void SetMaterial(Material m, int index) { }
        public void SetMaterial(Material m, Texture t) { }
        public void SetTexture(Texture t) { }
        public void SetMesh(Mesh m) { }
        public void Clear() { }
        public bool hasMoved => false;
        public bool cullTransparentMesh { get; set; }
    }
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        /// <summary>
        /// This stub always returns true. With a camera, it takes the point at the near clip plane
        /// rather than where the ray meets the rectangle's plane. Unity intersects that plane and
        /// returns false when the ray misses it.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
            localPoint = rect.InverseTransformPoint(world); return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane)); return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp); return rect.rect.Contains(lp);
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var corners = new Vector3[4]; var b = new Bounds(); bool first = true;
            foreach (var rt in child.GetComponentsInChildren<RectTransform>())
            {
                rt.GetWorldCorners(corners);
                foreach (var c in corners) { var p = root.InverseTransformPoint(c); if (first) { b = new Bounds(p, Vector3.zero); first = false; } else b.Encapsulate(p); }
            }
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnValidate() { }
        protected virtual void Reset() { }
        public bool IsDestroyed() => this == null;
    }
    public enum MoveDirection { Left, Up, Right, Down, None }
    public class AbstractEventData { protected bool m_Used; public virtual void Use() => m_Used = true; public virtual void Reset() => m_Used = false; public virtual bool used => m_Used; }
    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public BaseInputModule currentInputModule => m_EventSystem?.currentInputModule;
        public GameObject selectedObject { get => m_EventSystem?.currentSelectedGameObject; set => m_EventSystem?.SetSelectedGameObject(value); }
    }
    public class AxisEventData : BaseEventData { public AxisEventData(EventSystem es) : base(es) { } public Vector2 moveVector { get; set; } public MoveDirection moveDir { get; set; } }
    public struct RaycastResult { public GameObject gameObject; public float distance; public float index; public int depth; public int sortingLayer; public int sortingOrder; public Vector3 worldPosition; public Vector3 worldNormal; public Vector2 screenPosition; public bool isValid => gameObject != null; public void Clear() { this = default; } }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public enum FramePressState { Pressed, Released, PressedAndReleased, NotChanged }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public int pointerId { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public bool useDragThreshold { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject lastPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0;
    }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false; bool any = false;
            // An exception from a handler propagates to the caller here and skips the remaining
            // handlers. Unity catches each handler's exception, logs it and goes on.
            foreach (var h in target.GetComponents<T>()) { if (h is Behaviour b && !b.isActiveAndEnabled) continue; functor(h, eventData); any = true; }
            return any;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent) if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            // This stub accepts a matching component even when it is disabled. Unity only counts
            // active and enabled handlers here, and in CanHandleEvent.
            for (var t = root != null ? root.transform : null; t != null; t = t.parent) if (t.GetComponent<T>() != null) return t.gameObject;
            return null;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => go != null && go.GetComponent<T>() != null;
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<ISelectHandler> selectHandler => (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler => (h, e) => h.OnDeselect(e);
        public static EventFunction<ISubmitHandler> submitHandler => (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler => (h, e) => h.OnCancel(e);
        public static EventFunction<IMoveHandler> moveHandler => (h, e) => h.OnMove((AxisEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler => (h, e) => h.OnScroll((PointerEventData)e);
    }
    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual void Process() { }
        public virtual bool IsModuleSupported() => true;
        public virtual bool ShouldActivateModule() => enabled;
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
        public BaseInput input => m_Input ??= new BaseInput();
        BaseInput m_Input;
    }
    public class BaseInput : UIBehaviour { public virtual Vector2 mousePosition => Input.mousePosition; public virtual bool GetMouseButtonDown(int b) => Input.GetMouseButtonDown(b); }
    public abstract class PointerInputModule : BaseInputModule { }
    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";
        public string verticalAxis { get; set; } = "Vertical";
        public string submitButton { get; set; } = "Submit";
        public string cancelButton { get; set; } = "Cancel";
        public float inputActionsPerSecond { get; set; } = 10f;
        public float repeatDelay { get; set; } = 0.5f;
        public bool forceModuleActive { get; set; }
    }
    public abstract class BaseRaycaster : UIBehaviour { public virtual Camera eventCamera => null; public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { } }
    public class PhysicsRaycaster : BaseRaycaster { }

    /// <summary>Keeps the selected object; SetSelectedGameObject sends OnDeselect/OnSelect like Unity.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current { get => systems.Count > 0 ? systems[0] : null; set { if (value != null) { systems.Remove(value); systems.Insert(0, value); } } }
        GameObject m_Selected; bool m_Selecting;
        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => m_Selected;
        public GameObject lastSelectedGameObject { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        public int pixelDragThreshold { get; set; } = 10;
        public bool alreadySelecting => m_Selecting;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        public bool isFocused => true;
        protected override void OnEnable() { systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        protected override void Start() { if (firstSelectedGameObject != null && m_Selected == null) SetSelectedGameObject(firstSelectedGameObject); }
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_Selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_Selecting = true;
            try
            {
                if (selected == m_Selected) return;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                lastSelectedGameObject = m_Selected;
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_Selecting = false; }
        }
        /// <summary>
        /// Both overloads are always false in this stub, and RaycastAll only clears the list. In
        /// Unity these ask the input module and the raycasters, so hover and hit tests never find
        /// anything here.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
        public void UpdateModules() { }
        internal static void ResetAll() => systems.Clear();
    }
}

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position; public Vector3 normal; public Vector4 tangent; public Color32 color; public Vector2 uv0, uv1, uv2, uv3;
        public static UIVertex simpleVert => new UIVertex { color = Color.white, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1) };
    }
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>(); readonly List<int> indices = new List<int>();
        public VertexHelper() { }
        /// <summary>
        /// This stub ignores the mesh and starts empty. Unity's constructor copies the mesh's
        /// vertices and indices.
        /// </summary>
        public VertexHelper(Mesh m) { }
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent) => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddTriangle(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }
        public void AddUIVertexQuad(UIVertex[] q) { int s = verts.Count; verts.AddRange(q); AddTriangle(s, s + 1, s + 2); AddTriangle(s + 2, s + 3, s); }
        public void AddUIVertexStream(List<UIVertex> v, List<int> i) { verts.AddRange(v); indices.AddRange(i); }
        public void AddUIVertexTriangleStream(List<UIVertex> v) { int s = verts.Count; verts.AddRange(v); for (int i = 0; i < v.Count; i++) indices.Add(s + i); }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); foreach (var i in indices) stream.Add(verts[i]); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { verts[i] = vertex; }
        /// <summary>
        /// This stub writes only positions, colors, uv0 and triangles. Unity also writes uv1 to
        /// uv3, normals and tangents.
        /// </summary>
        public void FillMesh(Mesh mesh) { mesh.Clear(); mesh.vertices = verts.Select(v => v.position).ToArray(); mesh.colors = verts.Select(v => (Color)v.color).ToArray(); mesh.uv = verts.Select(v => v.uv0).ToArray(); mesh.triangles = indices.ToArray(); mesh.RecalculateBounds(); }
        public void Dispose() { }
    }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface ILayoutElement { }
    public interface ICanvasElement { void Rebuild(CanvasUpdate executing); Transform transform { get; } }
    public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : EventSystems.UIBehaviour, ICanvasElement
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;
        [NonSerialized] VertexHelper m_Vh;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material ?? defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Material defaultMaterial => s_Default ??= new Material((Shader)null) { name = "Default UI Material" };
        static Material s_Default;
        public virtual Texture mainTexture => null;
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public int depth => 0;
        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); SetLayoutDirty(); }
        /// <summary>
        /// These dirty marks do nothing in this stub, while Unity queues the graphic for rebuild.
        /// Geometry is built only when Rebuild is called directly, and the result never reaches the
        /// CanvasRenderer.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void Rebuild(CanvasUpdate update) { m_Vh ??= new VertexHelper(); OnPopulateMesh(m_Vh); }
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        public virtual void SetNativeSize() { }
        /// <summary>
        /// This stub returns raycastTarget alone. Unity also checks CanvasGroup.blocksRaycasts and
        /// raycast filter components on the object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => raycastTarget;
        /// <summary>
        /// This stub ignores duration, useAlpha and useRGB and sets the full target color at once.
        /// Unity fades over the duration and leaves alpha unchanged when useAlpha is false.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { canvasRenderer.SetColor(targetColor); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) { canvasRenderer.SetColor(targetColor); }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        public void GraphicUpdateComplete() { }
        public void LayoutComplete() { }
        public void OnCullingChanged() { }
    }
    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        public bool maskable { get; set; } = true;
        public bool isMaskingGraphic { get; set; }
        /// <summary>
        /// This stub returns the base material unchanged. Unity substitutes a stencil material when
        /// the graphic sits under a Mask.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
        public MaskableGraphic.CullStateChangedEvent onCullStateChanged { get; set; } = new CullStateChangedEvent();
        [Serializable] public class CullStateChangedEvent : UnityEvent<bool> { }
    }

    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float pixelsPerUnit => 1f;
        /// <summary>
        /// This stub estimates size rather than measuring glyphs. For text "abc\nde" at fontSize
        /// 14, the width is 3 × 14 × 0.5 = 21 and the height is 2 × 14 × 1 = 28.
        /// </summary>
        public virtual float preferredWidth => Lines().DefaultIfEmpty("").Max(l => l.Length) * fontSize * 0.5f;
        public virtual float preferredHeight => Lines().Count() * fontSize * lineSpacing;
        public virtual float minWidth => 0; public virtual float minHeight => 0; public virtual float flexibleWidth => -1; public virtual float flexibleHeight => -1;
        IEnumerable<string> Lines() => (m_Text ?? "").Split('\n');
        public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
        public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings { fontSize = fontSize, font = font };
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public void FontTextureChanged() { }
    }
    public class TextGenerator
    {
        /// <summary>
        /// This stub generates nothing: Populate always succeeds, counts are fixed, and characters
        /// and lines are always empty. The preferred height is one line of fontSize however long
        /// the string is.
        /// </summary>
        public int characterCount => 0; public int characterCountVisible => 0; public int lineCount => 1;
        public float GetPreferredWidth(string str, TextGenerationSettings s) => (str ?? "").Length * s.fontSize * 0.5f;
        public float GetPreferredHeight(string str, TextGenerationSettings s) => s.fontSize;
        public bool Populate(string str, TextGenerationSettings s) => true;
        public IList<UICharInfo> characters => new List<UICharInfo>();
        public IList<UILineInfo> lines => new List<UILineInfo>();
    }
    public struct UICharInfo { public Vector2 cursorPos; public float charWidth; }
    public struct UILineInfo { public int startCharIdx; public int height; public float topY; }
    public struct TextGenerationSettings { public Font font; public int fontSize; public Color color; public float lineSpacing; public bool richText; public float scaleFactor; public FontStyle fontStyle; public TextAnchor textAnchor; public bool resizeTextForBestFit; public Vector2 generationExtents; public Vector2 pivot; public bool generateOutOfBounds; public HorizontalWrapMode horizontalOverflow; public VerticalWrapMode verticalOverflow; }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }
        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite ?? m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        float m_Fill = 1f;
        public float fillAmount { get => m_Fill; set => m_Fill = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float alphaHitTestMinimumThreshold { get; set; }
        public bool useSpriteMesh { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
        public bool hasBorder => false;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        /// <summary>
        /// This stub copies the sprite's pixel size directly. Unity scales it by the canvas
        /// referencePixelsPerUnit over the sprite's pixelsPerUnit, so the two agree only when those
        /// are equal.
        /// </summary>
        public override void SetNativeSize() { if (overrideSprite != null && rectTransform != null) rectTransform.sizeDelta = overrideSprite.rect.size; }
        public virtual float preferredWidth => overrideSprite != null ? overrideSprite.rect.width : 0;
        public virtual float preferredHeight => overrideSprite != null ? overrideSprite.rect.height : 0;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
    }

    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    public struct ColorBlock
    {
        public Color normalColor { get; set; } public Color highlightedColor { get; set; } public Color pressedColor { get; set; } public Color selectedColor { get; set; } public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; } public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f), selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f };
    }
    public struct SpriteState { public Sprite highlightedSprite { get; set; } public Sprite pressedSprite { get; set; } public Sprite selectedSprite { get; set; } public Sprite disabledSprite { get; set; } }
    public class AnimationTriggers { public string normalTrigger { get; set; } = "Normal"; public string highlightedTrigger { get; set; } = "Highlighted"; public string pressedTrigger { get; set; } = "Pressed"; public string selectedTrigger { get; set; } = "Selected"; public string disabledTrigger { get; set; } = "Disabled"; }

    public class Selectable : EventSystems.UIBehaviour, EventSystems.IPointerEnterHandler, EventSystems.IPointerExitHandler, EventSystems.IPointerDownHandler, EventSystems.IPointerUpHandler, EventSystems.ISelectHandler, EventSystems.IDeselectHandler, EventSystems.IMoveHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        static readonly List<Selectable> all = new List<Selectable>();
        public static Selectable[] allSelectablesArray => all.ToArray();
        public static List<Selectable> allSelectables => all.ToList();
        public static int allSelectableCount => all.Count;
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public AnimationTriggers animationTriggers { get; set; } = new AnimationTriggers();
        [SerializeField] Graphic m_TargetGraphic;
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Animator animator => GetComponent<Animator>();
        protected override void OnEnable() { all.Add(this); }
        protected override void OnDisable() { all.Remove(this); }
        /// <summary>
        /// This stub requires every CanvasGroup up the hierarchy to be interactable. Unity stops
        /// climbing at a group that has ignoreParentGroups set.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable && (GetComponentsInParent<CanvasGroup>().All(g => g.interactable));
        public virtual void Select() { if (EventSystem.current != null && !EventSystem.current.alreadySelecting) EventSystem.current.SetSelectedGameObject(gameObject); }
        protected bool IsHighlighted() => false;
        protected bool IsPressed() => false;
        public virtual Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized; Selectable best = null; float bestScore = float.NegativeInfinity; var pos = transform.position;
            foreach (var s in all)
            {
                if (s == this || !s.IsInteractable() || s.navigation.mode == Navigation.Mode.None) continue;
                var d = s.transform.position - pos; float dot = Vector3.Dot(dir, d); if (dot <= 0) continue;
                float score = dot / d.sqrMagnitude; if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
        /// <summary>
        /// Outside Explicit mode, these searches run even when the mode lacks that axis. Unity
        /// returns null, for example, for left or right under Vertical mode. wrapAround is ignored
        /// here.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnLeft : FindSelectable(Vector3.left);
        public virtual Selectable FindSelectableOnRight() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnRight : FindSelectable(Vector3.right);
        public virtual Selectable FindSelectableOnUp() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnUp : FindSelectable(Vector3.up);
        public virtual Selectable FindSelectableOnDown() => navigation.mode == Navigation.Mode.Explicit ? navigation.selectOnDown : FindSelectable(Vector3.down);
        public virtual void OnMove(EventSystems.AxisEventData eventData)
        {
            // MoveDirection.None falls through to the downward search in this stub, while Unity
            // does nothing for it. The search scores a candidate by its dot product over its
            // squared distance, so one at (100,0) and one at (50,50) both score 0.01 moving right,
            // and the earlier one in the list wins.
            Selectable s = eventData.moveDir == EventSystems.MoveDirection.Left ? FindSelectableOnLeft() : eventData.moveDir == EventSystems.MoveDirection.Right ? FindSelectableOnRight() : eventData.moveDir == EventSystems.MoveDirection.Up ? FindSelectableOnUp() : FindSelectableOnDown();
            if (s != null && s.IsActive()) { eventData.selectedObject = s.gameObject; eventData.Use(); }
        }
        /// <summary>
        /// These pointer handlers are empty in this stub. In Unity, a left press on an interactable
        /// Selectable with navigation selects it, and enter, exit, press and release drive the
        /// color transition.
        /// </summary>
        public virtual void OnPointerDown(EventSystems.PointerEventData eventData) { }
        public virtual void OnPointerUp(EventSystems.PointerEventData eventData) { }
        public virtual void OnPointerEnter(EventSystems.PointerEventData eventData) { }
        public virtual void OnPointerExit(EventSystems.PointerEventData eventData) { }
        public virtual void OnSelect(EventSystems.BaseEventData eventData) { }
        public virtual void OnDeselect(EventSystems.BaseEventData eventData) { }
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        internal static void ResetAll() => all.Clear();
    }
    public class Button : Selectable, EventSystems.IPointerClickHandler, EventSystems.ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(EventSystems.PointerEventData eventData) { if (eventData.button == EventSystems.PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(EventSystems.BaseEventData eventData) => Press();
    }
    public class Toggle : Selectable, EventSystems.IPointerClickHandler, EventSystems.ISubmitHandler
    {
        public enum ToggleTransition { None, Fade }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        ToggleGroup m_Group;
        /// <summary>
        /// This stub does not unregister the toggle from its previous group, which Unity does.
        /// </summary>
        public ToggleGroup group { get => m_Group; set { m_Group = value; value?.RegisterToggle(this); } }
        /// <summary>
        /// This stub ignores allowSwitchOff, so the last toggle on in a group can be turned off.
        /// Unity keeps it on when the group disallows switching off.
        /// </summary>
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; if (value) m_Group?.NotifyToggleOn(this); onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
        public virtual void OnPointerClick(EventSystems.PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(EventSystems.BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }
    public class ToggleGroup : EventSystems.UIBehaviour
    {
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }
        internal void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        public void NotifyToggleOn(Toggle t) { foreach (var o in toggles) if (o != t) o.isOn = false; }
        public bool AnyTogglesOn() => toggles.Any(t => t.isOn);
        public IEnumerable<Toggle> ActiveToggles() => toggles.Where(t => t.isOn);
        public void SetAllTogglesOff() { foreach (var t in toggles) t.isOn = false; }
    }
    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] bool m_WholeNumbers;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, false); } }
        public virtual float value { get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; set => Set(value, true); }
        public float normalizedValue { get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue)); if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return; m_Value = v; if (sendCallback) onValueChanged.Invoke(v);
        }
    }
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        float m_Value; float m_Size = 0.2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        /// <summary>
        /// This stub stores numberOfSteps but never applies it. For 5 steps and a value of 0.3,
        /// Unity's value reads 0.25 and this stub's reads 0.3.
        /// </summary>
        public int numberOfSteps { get; set; }
        public float value { get => m_Value; set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        public void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp01(input);
    }
    public class ScrollRect : EventSystems.UIBehaviour, EventSystems.IScrollHandler, EventSystems.IDragHandler, EventSystems.IBeginDragHandler, EventSystems.IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        Vector2 m_Normalized = new Vector2(0, 1);
        /// <summary>
        /// This stub only stores the position and raises onValueChanged on every set, even without
        /// change. Unity computes the position from the content and viewport bounds, moves the
        /// content, and raises the event when it has moved.
        /// </summary>
        public Vector2 normalizedPosition { get => m_Normalized; set { m_Normalized = value; onValueChanged.Invoke(value); } }
        public float horizontalNormalizedPosition { get => m_Normalized.x; set => normalizedPosition = new Vector2(value, m_Normalized.y); }
        public float verticalNormalizedPosition { get => m_Normalized.y; set => normalizedPosition = new Vector2(m_Normalized.x, value); }
        public void StopMovement() { velocity = Vector2.zero; }
        public virtual void OnScroll(EventSystems.PointerEventData data) { }
        public virtual void OnDrag(EventSystems.PointerEventData data) { }
        public virtual void OnBeginDrag(EventSystems.PointerEventData data) { }
        public virtual void OnEndDrag(EventSystems.PointerEventData data) { }
        public virtual void Rebuild(CanvasUpdate executing) { }
    }
    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string m_Text = "";
        /// <summary>
        /// This stub raises onValueChanged even when the text is unchanged and does not apply
        /// characterLimit. Unity returns early on equal text and truncates to the limit.
        /// </summary>
        public string text { get => m_Text; set { m_Text = value ?? ""; onValueChanged.Invoke(m_Text); } }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused => false;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public void ActivateInputField() { }
        public void DeactivateInputField() { }
    }
    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public class OptionData { public string text; public Sprite image; public OptionData() { } public OptionData(string text) { this.text = text; } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        int m_Value;
        /// <summary>
        /// This stub takes any int. Unity clamps the value to the option indices and ignores the
        /// set while there are no options.
        /// </summary>
        public int value { get => m_Value; set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); } }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public void AddOptions(List<string> o) { foreach (var s in o) options.Add(new OptionData(s)); }
        public void AddOptions(List<OptionData> o) => options.AddRange(o);
        public void ClearOptions() => options.Clear();
        public void RefreshShownValue() { }
        public void SetValueWithoutNotify(int input) => m_Value = input;
    }
    public class Mask : EventSystems.UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public Graphic graphic => GetComponent<Graphic>();
        public RectTransform rectTransform => transform as RectTransform;
        public virtual bool MaskEnabled() => IsActive();
    }
    public class RectMask2D : EventSystems.UIBehaviour { public Vector4 padding { get; set; } public Vector2Int softness { get; set; } }
    public abstract class BaseMeshEffect : EventSystems.UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }
    /// <summary>
    /// This stub adds no vertices. Unity's Shadow and Outline add offset copies of the graphic's
    /// geometry in effectColor.
    /// </summary>
    public class Shadow : BaseMeshEffect { public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f); public Vector2 effectDistance { get; set; } = new Vector2(1, -1); public bool useGraphicAlpha { get; set; } = true; public override void ModifyMesh(VertexHelper vh) { } }
    public class Outline : Shadow { }
    public class PositionAsUV1 : BaseMeshEffect { public override void ModifyMesh(VertexHelper vh) { } }

    public abstract class LayoutGroup : EventSystems.UIBehaviour, ILayoutElement
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        /// <summary>
        /// The layout passes in this stub are empty, so no child is sized or placed. Preferred
        /// sizes are 0.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
        public virtual float preferredWidth => 0; public virtual float preferredHeight => 0;
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }
    public class ContentSizeFitter : EventSystems.UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;
    }
    public class LayoutElement : EventSystems.UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1; public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1; public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1; public float flexibleHeight { get; set; } = -1;
        public int layoutPriority { get; set; } = 1;
    }
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
    public static class LayoutUtility
    {
        /// <summary>
        /// This stub returns the current rect size and 0 for minimums. Unity asks the
        /// ILayoutElement components on the object.
        /// </summary>
        public static float GetPreferredWidth(RectTransform rect) => rect.rect.width;
        public static float GetPreferredHeight(RectTransform rect) => rect.rect.height;
        public static float GetMinWidth(RectTransform rect) => 0;
        public static float GetMinHeight(RectTransform rect) => 0;
    }
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
    }
    public class GraphicRaycaster : EventSystems.BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; }
    }
    public class CanvasUpdateRegistry { public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) { } public static bool IsRebuildingLayout() => false; }
}

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }
}
