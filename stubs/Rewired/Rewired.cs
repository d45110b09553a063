// Stands in for the Rewired input library: ReInput, Player, the stand-in devices (one Keyboard, one Mouse, Joysticks attached through
// UnityEngine.StandIn.Joysticks), controller maps loaded from Resources/Rewired/DefaultMaps.json, element assignment and polling.
// Keyboard element ids are the UnityEngine.KeyCode values (names = KeyCode names); mouse elements are 0 "Mouse Horizontal",
// 1 "Mouse Vertical", 2 "Mouse Wheel", 3 "Left Mouse Button", 4 "Right Mouse Button", 5 "Mouse Button 3"; the stand-in gamepad's
// elements are listed in Joystick.ElementNames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.StandIn;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum InputActionType { Axis = 0, Button = 1 }
    public enum ControllerElementType { Axis = 0, Button = 1, CompoundElement = 2 }
    public enum AxisType { None = 0, Normal = 1, Split = 2 }
    [Flags] public enum ModifierKeyFlags { None = 0, Control = 1, Alt = 2, Shift = 4, Command = 8, Unknown = 16 }
    public enum ModifierKey { None = 0, Control = 1, Alt = 2, Shift = 3, Command = 4 }
    public enum ElementAssignmentType { KeyboardKey, SplitAxis, FullAxis, Button }
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class ActionIdPropertyAttribute : UnityEngine.PropertyAttribute { public Type Type; public ActionIdPropertyAttribute(Type type) { Type = type; } }
    public interface IControllerTemplate { Guid typeGuid { get; } string name { get; } }
    public interface IControllerTemplateElement { string name { get; } }
    public interface IControllerTemplateAxis : IControllerTemplateElement { float value { get; } float valuePrev { get; } }
    public interface IControllerTemplateButton : IControllerTemplateElement { bool value { get; } bool justPressed { get; } bool justReleased { get; } }

    public sealed class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public string positiveDescriptiveName { get; internal set; }
        public string negativeDescriptiveName { get; internal set; }
        public InputActionType type { get; internal set; }
        public int categoryId { get; internal set; }
        public bool userAssignable { get; internal set; } = true;
    }
    public sealed class InputCategory { public int id { get; internal set; } public string name { get; internal set; } public string descriptiveName { get; internal set; } public bool userAssignable { get; internal set; } = true; }
    public sealed class InputMapCategory { public int id { get; internal set; } public string name { get; internal set; } public string descriptiveName { get; internal set; } public bool userAssignable { get; internal set; } = true; }
    public sealed class InputLayout { public int id { get; internal set; } public string name { get; internal set; } public string descriptiveName { get; internal set; } }

    public struct ElementAssignment
    {
        public ElementAssignmentType type; public int elementMapId; public int elementIdentifierId; public AxisRange axisRange;
        public KeyCode keyboardKey; public ModifierKeyFlags modifierKeyFlags; public int actionId; public Pole axisContribution; public bool invert;
        public ElementAssignment(KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution) : this(keyboardKey, modifierKeyFlags, actionId, axisContribution, -1) { }
        public ElementAssignment(KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, int elementMapId)
        { type = ElementAssignmentType.KeyboardKey; this.keyboardKey = keyboardKey; this.modifierKeyFlags = modifierKeyFlags; this.actionId = actionId; this.axisContribution = axisContribution; this.elementMapId = elementMapId; elementIdentifierId = (int)keyboardKey; axisRange = AxisRange.Positive; invert = false; }
        public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution) : this(elementIdentifierId, actionId, axisContribution, -1) { }
        public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution, int elementMapId)
        { type = ElementAssignmentType.Button; this.elementIdentifierId = elementIdentifierId; this.actionId = actionId; this.axisContribution = axisContribution; this.elementMapId = elementMapId; axisRange = AxisRange.Positive; keyboardKey = KeyCode.None; modifierKeyFlags = ModifierKeyFlags.None; invert = false; }
        public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution) : this(elementIdentifierId, axisRange, actionId, axisContribution, -1) { }
        public ElementAssignment(int elementIdentifierId, AxisRange axisRange, int actionId, Pole axisContribution, int elementMapId)
        { type = axisRange == AxisRange.Full ? ElementAssignmentType.FullAxis : ElementAssignmentType.SplitAxis; this.elementIdentifierId = elementIdentifierId; this.axisRange = axisRange; this.actionId = actionId; this.axisContribution = axisContribution; this.elementMapId = elementMapId; keyboardKey = KeyCode.None; modifierKeyFlags = ModifierKeyFlags.None; invert = false; }
    }

    public class ActionElementMap
    {
        static int nextId = 1;
        internal ActionElementMap(ControllerMap map) { controllerMap = map; id = nextId++; }
        public int id { get; internal set; }
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName => controllerMap?.controller?.ElementName(elementIdentifierId) ?? Devices.ElementName(controllerMap.controllerType, elementIdentifierId);
        public ControllerElementType elementType { get; internal set; }
        public int elementIndex => elementIdentifierId;
        public KeyCode keyCode { get; internal set; }
        public KeyboardKeyCode keyboardKeyCode => (KeyboardKeyCode)(int)keyCode;
        public ModifierKeyFlags modifierKeyFlags { get; internal set; }
        /// <summary>
        /// modifierKey1 is always None here, even when modifierKeyFlags holds modifiers. Rewired
        /// reports the map's first modifier key.
        /// </summary>
        public ModifierKey modifierKey1 => ModifierKey.None;
        public Pole axisContribution { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public AxisType axisType => elementType == ControllerElementType.Axis ? (axisRange == AxisRange.Full ? AxisType.Normal : AxisType.Split) : AxisType.None;
        public bool invert { get; internal set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }
        public string actionDescriptiveName => ReInput.mapping.GetAction(actionId)?.descriptiveName ?? "";
        public bool hasModifiers => modifierKeyFlags != ModifierKeyFlags.None;
        public bool ShowInField(AxisRange fieldAxisRange) => true;
        internal ActionElementMap Copy(ControllerMap map) => new ActionElementMap(map) { actionId = actionId, elementIdentifierId = elementIdentifierId, elementType = elementType, keyCode = keyCode, modifierKeyFlags = modifierKeyFlags, axisContribution = axisContribution, axisRange = axisRange, invert = invert, enabled = enabled };
    }
    public enum KeyboardKeyCode { None = 0 }

    public class ControllerMap
    {
        static int nextId = 1;
        internal readonly List<ActionElementMap> elements = new List<ActionElementMap>();
        internal ControllerMap() { id = nextId++; }
        public int id { get; private set; }
        public int categoryId { get; internal set; }
        public int layoutId { get; internal set; }
        public string name { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public bool enabled { get; set; } = true;
        internal Player player;
        public Controller controller => ReInput.controllers.GetController(controllerType, controllerId);
        public Guid hardwareGuid => controller is Joystick j ? j.hardwareTypeGuid : Guid.Empty;
        public IList<ActionElementMap> AllMaps => elements.ToList();
        public IList<ActionElementMap> ButtonMaps => elements.Where(e => e.elementType == ControllerElementType.Button).ToList();
        public IList<ActionElementMap> AxisMaps => elements.Where(e => e.elementType == ControllerElementType.Axis).ToList();
        public int elementMapCount => elements.Count;
        public ActionElementMap[] GetElementMapsWithAction(int actionId) => elements.Where(e => e.actionId == actionId).ToArray();
        public ActionElementMap[] GetElementMapsWithAction(string actionName) { var a = ReInput.mapping.GetAction(actionName); return a == null ? new ActionElementMap[0] : GetElementMapsWithAction(a.id); }
        public int GetElementMapsWithAction(int actionId, List<ActionElementMap> results) { results.Clear(); results.AddRange(GetElementMapsWithAction(actionId)); return results.Count; }
        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) => GetElementMapsWithAction(actionId);
        public ActionElementMap GetFirstElementMapWithAction(int actionId) => elements.FirstOrDefault(e => e.actionId == actionId);
        public ActionElementMap GetFirstElementMapWithAction(string actionName) { var a = ReInput.mapping.GetAction(actionName); return a == null ? null : GetFirstElementMapWithAction(a.id); }
        public ActionElementMap GetElementMap(int elementMapId) => elements.FirstOrDefault(e => e.id == elementMapId);
        public ActionElementMap[] GetElementMapsWithElementTarget(int elementIdentifierId) => elements.Where(e => e.elementIdentifierId == elementIdentifierId).ToArray();
        public bool ContainsAction(int actionId) => elements.Any(e => e.actionId == actionId);
        public bool ContainsElementMap(int elementMapId) => elements.Any(e => e.id == elementMapId);
        ControllerElementType TypeFor(ElementAssignment a)
        {
            if (controllerType == ControllerType.Keyboard) return ControllerElementType.Button;
            return Devices.IsAxis(controllerType, a.elementIdentifierId) ? ControllerElementType.Axis : ControllerElementType.Button;
        }
        void Apply(ActionElementMap m, ElementAssignment a)
        {
            m.actionId = a.actionId; m.axisContribution = a.axisContribution; m.modifierKeyFlags = a.modifierKeyFlags; m.invert = a.invert;
            if (controllerType == ControllerType.Keyboard) { m.keyCode = a.keyboardKey != KeyCode.None ? a.keyboardKey : (KeyCode)a.elementIdentifierId; m.elementIdentifierId = (int)m.keyCode; }
            else m.elementIdentifierId = a.elementIdentifierId;
            m.elementType = TypeFor(a);
            m.axisRange = m.elementType == ControllerElementType.Axis ? a.axisRange : AxisRange.Positive;
        }
        public bool CreateElementMap(ElementAssignment elementAssignment) { var m = new ActionElementMap(this); Apply(m, elementAssignment); elements.Add(m); return true; }
        public bool CreateElementMap(ElementAssignment elementAssignment, out ActionElementMap result) { result = new ActionElementMap(this); Apply(result, elementAssignment); elements.Add(result); return true; }
        public bool ReplaceElementMap(ElementAssignment elementAssignment)
        {
            var m = GetElementMap(elementAssignment.elementMapId); if (m == null) return false;
            Apply(m, elementAssignment); return true;
        }
        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment) => ReplaceElementMap(elementAssignment) || CreateElementMap(elementAssignment);
        public bool DeleteElementMap(int elementMapId) => elements.RemoveAll(e => e.id == elementMapId) > 0;
        public bool DeleteElementMapsWithAction(int actionId) => elements.RemoveAll(e => e.actionId == actionId) > 0;
        public void ClearElementMaps() => elements.Clear();
        public bool ContainsElementIdentifier(int elementIdentifierId) => elements.Any(e => e.elementIdentifierId == elementIdentifierId);
        /// <summary>
        /// Both serializers return an empty string in this stub. Rewired's give the map's contents
        /// as XML or JSON.
        /// </summary>
        public string ToXmlString() => "";
        public string ToJsonString() => "";
        internal ControllerMap Copy(ControllerType type, int controllerId)
        {
            var c = new ControllerMap { categoryId = categoryId, layoutId = layoutId, name = name, controllerType = type, controllerId = controllerId, enabled = enabled };
            foreach (var e in elements) c.elements.Add(e.Copy(c));
            return c;
        }
    }
    public sealed class KeyboardMap : ControllerMap { }
    public sealed class MouseMap : ControllerMap { }
    public sealed class JoystickMap : ControllerMap { }

    public struct ControllerPollingInfo
    {
        public bool success { get; internal set; }
        public int playerId { get; internal set; }
        public int controllerId { get; internal set; }
        public string controllerName { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public Controller controller => ReInput.controllers.GetController(controllerType, controllerId);
        public ControllerElementType elementType { get; internal set; }
        public int elementIndex => elementIdentifierId;
        public float axisValue { get; internal set; }
        public Pole axisPole { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public KeyCode keyboardKey { get; internal set; }
    }
    public sealed class InputActionSourceData
    {
        public ControllerType controllerType => controller.type;
        public Controller controller { get; internal set; }
        public ControllerMap controllerMap { get; internal set; }
        public ActionElementMap actionElementMap { get; internal set; }
    }
    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType) { this.name = name; this.controllerId = controllerId; this.controllerType = controllerType; }
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
        public Controller controller => ReInput.controllers.GetController(controllerType, controllerId);
    }

    public abstract class ControllerExtension { public Controller controller { get; internal set; } }
    public interface IGamepadTemplate : IControllerTemplate { }

    public abstract class Controller
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string hardwareName { get; internal set; }
        public string tag { get; set; }
        public ControllerType type { get; internal set; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; } = true;
        public string identifier => type + "_" + id;
        public Guid hardwareTypeGuid { get; internal set; }
        public Guid deviceInstanceGuid { get; internal set; } = Guid.NewGuid();
        internal abstract IEnumerable<int> ElementIds { get; }
        internal abstract string ElementName(int elementId);
        internal abstract float ValueAt(int elementId, int frame);
        internal bool ActiveAt(int elementId, int frame) => Math.Abs(ValueAt(elementId, frame)) > 0.5f;
        internal virtual bool IsAxisElement(int elementId) => false;
        int F => Time.frameCount;
        public int buttonCount => ElementIds.Count(e => !IsAxisElement(e));
        public int elementCount => ElementIds.Count();
        public bool GetAnyButton() => ElementIds.Any(e => !IsAxisElement(e) && ActiveAt(e, F));
        public bool GetAnyButtonDown() => ElementIds.Any(e => !IsAxisElement(e) && ActiveAt(e, F) && !ActiveAt(e, F - 1));
        public bool GetAnyButtonUp() => ElementIds.Any(e => !IsAxisElement(e) && !ActiveAt(e, F) && ActiveAt(e, F - 1));
        public bool GetAnyButtonChanged() => ElementIds.Any(e => !IsAxisElement(e) && ActiveAt(e, F) != ActiveAt(e, F - 1));
        public bool GetAnyButtonPrev() => ElementIds.Any(e => !IsAxisElement(e) && ActiveAt(e, F - 1));
        public bool GetButton(int index) => ActiveAt(index, F);
        public bool GetButtonDown(int index) => ActiveAt(index, F) && !ActiveAt(index, F - 1);
        public bool GetButtonUp(int index) => !ActiveAt(index, F) && ActiveAt(index, F - 1);
        public bool GetButtonById(int elementIdentifierId) => GetButton(elementIdentifierId);
        public bool GetButtonDownById(int elementIdentifierId) => GetButtonDown(elementIdentifierId);
        /// <summary>
        /// GetExtension always gives null here, so no controller exposes an extension such as
        /// DualShock4Extension. Rewired returns the controller's extension when its hardware has
        /// one.
        /// </summary>
        public T GetExtension<T>() where T : ControllerExtension => null;
        /// <summary>
        /// Templates are absent in this stub: GetTemplate gives default and templates is empty.
        /// Rewired gives recognized gamepads a template such as IGamepadTemplate.
        /// </summary>
        public T GetTemplate<T>() where T : IControllerTemplate => default;
        public IControllerTemplate[] templates => new IControllerTemplate[0];
        public override string ToString() => name;
        public double GetLastTimeAnyElementChanged() { int f = LastChangeFrame(); return f < 0 ? 0.0 : f * (double)Time.FrameStep; }
        public double GetLastTimeActive() => GetLastTimeAnyElementChanged();
        public double GetLastTimeAnyButtonPressed() { int f = LastActiveFrame(); return f < 0 ? 0.0 : f * (double)Time.FrameStep; }
        /// <summary>Latest frame at which an element went active (or, with changes, changed at all); -1 for none.</summary>
        internal abstract int LastFrame(bool changes);
        internal int LastChangeFrame() => LastFrame(true);
        internal int LastActiveFrame() => LastFrame(false);
    }
    public abstract class ControllerWithAxes : Controller
    {
        public int axisCount => ElementIds.Count(IsAxisElement);
        public float GetAxis(int index) => ValueAt(index, Time.frameCount);
        public float GetAxisPrev(int index) => ValueAt(index, Time.frameCount - 1);
        public float GetAxisRaw(int index) => GetAxis(index);
        public float GetAxisById(int id) => GetAxis(id);
    }
    public sealed class Keyboard : Controller
    {
        static readonly KeyCode[] keys = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Where(k => k != KeyCode.None && (k < KeyCode.Mouse0 || k > KeyCode.Mouse6) && k < KeyCode.JoystickButton0).Distinct().ToArray();
        internal Keyboard() { type = ControllerType.Keyboard; name = "Keyboard"; hardwareName = "Keyboard"; }
        internal override IEnumerable<int> ElementIds => keys.Select(k => (int)k);
        internal override string ElementName(int elementId) => ((KeyCode)elementId).ToString();
        internal override float ValueAt(int elementId, int frame) => Keys.HeldAt((KeyCode)elementId, frame) ? 1f : 0f;
        internal override int LastFrame(bool changes) => Keys.LastDownFrame(k => k < KeyCode.Mouse0 || k > KeyCode.Mouse6, changes);
        public bool GetKey(KeyCode key) => Keys.Held(key);
        public bool GetKeyDown(KeyCode key) => Keys.Down(key);
        public bool GetKeyUp(KeyCode key) => Keys.Up(key);
        /// <summary>
        /// GetModifierKey always answers false here. Rewired reports whether the Control, Alt,
        /// Shift or Command key is held.
        /// </summary>
        public bool GetModifierKey(ModifierKey k) => false;
        public KeyCode GetKeyCodeById(int elementIdentifierId) => (KeyCode)elementIdentifierId;
        public int GetElementIdentifierIdByKeyCode(KeyCode keyCode) => (int)keyCode;
        public IEnumerable<KeyCode> PollForAllKeys() => Keys.HeldKeys();
        public IEnumerable<KeyCode> PollForAllKeysDown() => Keys.DownKeys();
    }
    public sealed class Mouse : ControllerWithAxes
    {
        internal static readonly string[] names = { "Mouse Horizontal", "Mouse Vertical", "Mouse Wheel", "Left Mouse Button", "Right Mouse Button", "Mouse Button 3", "Mouse Button 4", "Mouse Button 5" };
        internal Mouse() { type = ControllerType.Mouse; name = "Mouse"; hardwareName = "Mouse"; }
        internal override IEnumerable<int> ElementIds => Enumerable.Range(0, names.Length);
        internal override string ElementName(int elementId) => elementId >= 0 && elementId < names.Length ? names[elementId] : "";
        internal override bool IsAxisElement(int elementId) => elementId < 3;
        /// <summary>
        /// The three axis elements (horizontal, vertical, wheel) always read 0 in this stub, so
        /// mouse-mapped axis actions stay at 0. Rewired reports mouse movement and wheel turns on
        /// them. Buttons 3 to 7 read the held state of KeyCode.Mouse0 onward.
        /// </summary>
        internal override float ValueAt(int elementId, int frame) => elementId >= 3 ? (Keys.HeldAt(KeyCode.Mouse0 + (elementId - 3), frame) ? 1f : 0f) : 0f;
        internal override int LastFrame(bool changes) => Keys.LastDownFrame(k => k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6, changes);
        public Vector2 screenPosition => UnityEngine.StandIn.Keys.mousePosition;
        /// <summary>
        /// The previous position equals the current one, and the delta and wheel delta are fixed at
        /// zero. Rewired tracks the mouse's motion between frames.
        /// </summary>
        public Vector2 screenPositionPrev => UnityEngine.StandIn.Keys.mousePosition;
        public Vector2 screenPositionDelta => Vector2.zero;
        public float wheelDelta => 0f;
        public bool GetButtonDown(MouseInputElement e) => GetButtonDown((int)e);
    }
    public enum MouseInputElement { Axis0 = 0, Axis1 = 1, Axis2 = 2, Button0 = 3, Button1 = 4, Button2 = 5 }

    public sealed class Joystick : ControllerWithAxes
    {
        /// <summary>The stand-in gamepad: ids 0-5 axes, 6-19 buttons.</summary>
        public static readonly string[] ElementNames = { "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "Left Trigger", "Right Trigger",
            "A", "B", "X", "Y", "Left Shoulder", "Right Shoulder", "Back", "Start", "Left Stick Button", "Right Stick Button", "D-Pad Up", "D-Pad Down", "D-Pad Left", "D-Pad Right" };
        public static readonly Guid StandInGamepadGuid = new Guid("5a4d0000-0000-4000-8000-00000000a001");
        internal readonly float[] vibration = new float[2];
        internal Joystick(int id, string name) { this.id = id; this.name = name; hardwareName = name; type = ControllerType.Joystick; hardwareTypeGuid = StandInGamepadGuid; }
        internal override IEnumerable<int> ElementIds => Enumerable.Range(0, ElementNames.Length);
        internal override string ElementName(int elementId) => elementId >= 0 && elementId < ElementNames.Length ? ElementNames[elementId] : "";
        internal override bool IsAxisElement(int elementId) => elementId < 6;
        internal override float ValueAt(int elementId, int frame) => Devices.JoystickValue(id, elementId, frame);
        internal override int LastFrame(bool changes) => Devices.LastFrame(id, changes);
        public int vibrationMotorCount => 2;
        public bool supportsVibration => true;
        public void SetVibration(int motorIndex, float motorLevel) { if (motorIndex >= 0 && motorIndex < 2) vibration[motorIndex] = motorLevel; }
        /// <summary>
        /// The duration is ignored, so the level stays until it is set again. Rewired stops the
        /// motor when the duration ends.
        /// </summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration) => SetVibration(motorIndex, motorLevel);
        public void SetVibration(float leftMotorLevel, float rightMotorLevel) { vibration[0] = leftMotorLevel; vibration[1] = rightMotorLevel; }
        public float GetVibration(int motorIndex) => vibration[motorIndex];
        public void StopVibration() { vibration[0] = vibration[1] = 0; }
        public long? systemId => id;
        public string unityJoystickName => name;
    }
    public sealed class CustomController : ControllerWithAxes
    {
        internal override IEnumerable<int> ElementIds => Enumerable.Empty<int>();
        internal override string ElementName(int elementId) => "";
        internal override float ValueAt(int elementId, int frame) => 0f;
        internal override int LastFrame(bool changes) => -1;
    }

    /// <summary>Device state and element tables shared by the stand-in devices.</summary>
    internal static class Devices
    {
        internal static readonly Dictionary<(int joy, int element), List<(int from, float value)>> joyValues = new Dictionary<(int, int), List<(int, float)>>();
        internal static float JoystickValue(int joy, int element, int frame)
        {
            if (!joyValues.TryGetValue((joy, element), out var list)) return 0f;
            float v = 0f; foreach (var (from, value) in list) { if (from <= frame) v = value; else break; }
            return v;
        }
        internal static int LastFrame(int joy, bool changes)
        {
            int f = Time.frameCount, best = -1;
            foreach (var kv in joyValues)
            {
                if (kv.Key.joy != joy) continue;
                float prev = 0f;
                foreach (var (from, value) in kv.Value)
                {
                    if (from > f) break;
                    bool active = Math.Abs(value) > 0.5f, was = Math.Abs(prev) > 0.5f;
                    if ((changes ? value != prev : active && !was) && from > best) best = from;
                    prev = value;
                }
            }
            return best;
        }
        internal static void SetJoystick(int joy, int element, int fromFrame, float value)
        {
            if (!joyValues.TryGetValue((joy, element), out var list)) joyValues[(joy, element)] = list = new List<(int, float)>();
            list.RemoveAll(e => e.from >= fromFrame);
            list.Add((fromFrame, value));
        }
        internal static string ElementName(ControllerType type, int id) => type == ControllerType.Keyboard ? ((KeyCode)id).ToString() : type == ControllerType.Mouse ? (id >= 0 && id < Mouse.names.Length ? Mouse.names[id] : "") : (id >= 0 && id < Joystick.ElementNames.Length ? Joystick.ElementNames[id] : "");
        internal static int ElementId(ControllerType type, string name)
        {
            if (type == ControllerType.Keyboard) return Keys.TryParse(name, out var k) ? (int)k : -1;
            var table = type == ControllerType.Mouse ? Mouse.names : Joystick.ElementNames;
            int i = Array.FindIndex(table, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : int.TryParse(name, out var n2) ? n2 : -1;
        }
        internal static bool IsAxis(ControllerType type, int id) => type == ControllerType.Mouse ? id < 3 : type == ControllerType.Joystick && id < 6;
    }

    public sealed class Player
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public bool isPlaying { get; set; }
        public bool isSystem { get; internal set; }
        public ControllerHelper controllers { get; }
        internal readonly List<ControllerMap> mapDefs = new List<ControllerMap>();   // joystick map templates
        internal Player() { controllers = new ControllerHelper(this); }

        public sealed class ControllerHelper
        {
            readonly Player player;
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal bool m_HasMouse, m_HasKeyboard = true;
            internal ControllerHelper(Player p) { player = p; maps = new MapHelper(p); }
            public MapHelper maps { get; }
            public bool hasMouse { get => m_HasMouse; set => m_HasMouse = value; }
            public bool hasKeyboard { get => m_HasKeyboard; set => m_HasKeyboard = value; }
            public bool excludeFromControllerAutoAssignment { get; set; }
            public int joystickCount => joysticks.Count;
            public int customControllerCount => 0;
            public int controllerCount => joysticks.Count + (m_HasMouse ? 1 : 0) + (m_HasKeyboard ? 1 : 0);
            public IList<Joystick> Joysticks => joysticks.ToList();
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public Mouse Mouse => ReInput.controllers.Mouse;
            public IList<CustomController> CustomControllers => new List<CustomController>();
            public IEnumerable<Controller> Controllers
            {
                get { if (m_HasKeyboard) yield return Keyboard; if (m_HasMouse) yield return Mouse; foreach (var j in joysticks.ToList()) yield return j; }
            }
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (controller.type == ControllerType.Keyboard) { m_HasKeyboard = true; return; }
                if (controller.type == ControllerType.Mouse) { m_HasMouse = true; return; }
                if (!(controller is Joystick j)) return;
                if (removeFromOtherPlayers) foreach (var p in ReInput.players.AllPlayers) if (p != player) p.controllers.RemoveController(j);
                if (joysticks.Contains(j)) return;
                joysticks.Add(j);
                foreach (var def in player.mapDefs) if (!maps.all.Any(m => m.controllerType == ControllerType.Joystick && m.controllerId == j.id && m.categoryId == def.categoryId && m.layoutId == def.layoutId)) maps.all.Add(def.Copy(ControllerType.Joystick, j.id));
            }
            public void AddController(ControllerType controllerType, int controllerId, bool removeFromOtherPlayers) => AddController(ReInput.controllers.GetController(controllerType, controllerId), removeFromOtherPlayers);
            public void AddController<T>(int controllerId, bool removeFromOtherPlayers) where T : Controller => AddController(ReInput.controllers.GetController<T>(controllerId), removeFromOtherPlayers);
            public bool RemoveController(Controller controller)
            {
                if (controller == null) return false;
                if (controller.type == ControllerType.Mouse) { bool h = m_HasMouse; m_HasMouse = false; return h; }
                if (controller.type == ControllerType.Keyboard) { bool h = m_HasKeyboard; m_HasKeyboard = false; return h; }
                return joysticks.Remove(controller as Joystick);
            }
            public bool RemoveController(ControllerType controllerType, int controllerId) => RemoveController(ReInput.controllers.GetController(controllerType, controllerId));
            public bool RemoveController<T>(int controllerId) where T : Controller => RemoveController(ReInput.controllers.GetController<T>(controllerId));
            public void ClearAllControllers() { joysticks.Clear(); m_HasMouse = false; m_HasKeyboard = false; }
            public void ClearControllersOfType(ControllerType controllerType)
            {
                if (controllerType == ControllerType.Joystick) joysticks.Clear();
                else if (controllerType == ControllerType.Mouse) m_HasMouse = false;
                else if (controllerType == ControllerType.Keyboard) m_HasKeyboard = false;
            }
            public void ClearControllersOfType<T>() where T : Controller => ClearControllersOfType(typeof(T) == typeof(Joystick) ? ControllerType.Joystick : typeof(T) == typeof(Mouse) ? ControllerType.Mouse : ControllerType.Keyboard);
            public bool ContainsController(Controller controller) => controller != null && Controllers.Contains(controller);
            public bool ContainsController(ControllerType controllerType, int controllerId) => GetController(controllerType, controllerId) != null;
            public bool ContainsController<T>(int controllerId) where T : Controller => Controllers.OfType<T>().Any(c => c.id == controllerId);
            public Controller GetController(ControllerType controllerType, int controllerId) => Controllers.FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
            public T GetController<T>(int controllerId) where T : Controller => Controllers.OfType<T>().FirstOrDefault(c => c.id == controllerId);
            public Controller GetLastActiveController() => Controllers.Select(c => (c, f: c.LastActiveFrame())).Where(x => x.f >= 0).OrderByDescending(x => x.f).Select(x => x.c).FirstOrDefault();
            /// <summary>
            /// This stub always returns null. Rewired returns the player's first controller that
            /// implements the template.
            /// </summary>
            public Controller GetFirstControllerWithTemplate<T>() => null;

            public sealed class MapHelper
            {
                readonly Player player;
                internal readonly List<ControllerMap> all = new List<ControllerMap>();
                internal MapHelper(Player p) { player = p; }
                static bool Cat(ControllerMap m, string category) => category == null || ReInput.mapping.MapCategoryName(m.categoryId) == category;
                static bool Lay(ControllerMap m, string layout) => layout == null || ReInput.mapping.LayoutName(m.layoutId) == layout;
                public int mapCount => all.Count;
                public IEnumerable<ControllerMap> GetAllMaps() => all.ToList();
                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => all.Where(m => m.controllerType == controllerType && Assigned(m)).ToList();
                bool Assigned(ControllerMap m) => m.controllerType != ControllerType.Joystick || player.controllers.joysticks.Any(j => j.id == m.controllerId);
                public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName) => all.Where(m => Cat(m, categoryName) && Assigned(m)).ToList();
                public IEnumerable<ControllerMap> GetAllMapsInCategory(string categoryName, ControllerType controllerType) => all.Where(m => m.controllerType == controllerType && Cat(m, categoryName) && Assigned(m)).ToList();
                public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId) => all.Where(m => m.categoryId == categoryId && Assigned(m)).ToList();
                public IList<ControllerMap> GetMaps(ControllerType controllerType, int controllerId) => all.Where(m => m.controllerType == controllerType && m.controllerId == controllerId).ToList();
                public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) => all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && Cat(m, categoryName) && Lay(m, layoutName));
                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId) => all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
                public ControllerMap GetMap(int mapId) => all.FirstOrDefault(m => m.id == mapId);
                public T GetMap<T>(int controllerId, string categoryName, string layoutName) where T : ControllerMap => GetMap(typeof(T) == typeof(KeyboardMap) ? ControllerType.Keyboard : typeof(T) == typeof(MouseMap) ? ControllerType.Mouse : ControllerType.Joystick, controllerId, categoryName, layoutName) as T;
                public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, string categoryName) => all.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && Cat(m, categoryName));
                public void SetMapsEnabled(bool state, string categoryName) { foreach (var m in all) if (Cat(m, categoryName)) m.enabled = state; }
                public void SetMapsEnabled(bool state, string categoryName, string layoutName) { foreach (var m in all) if (Cat(m, categoryName) && Lay(m, layoutName)) m.enabled = state; }
                public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName) { foreach (var m in all) if (m.controllerType == controllerType && Cat(m, categoryName)) m.enabled = state; }
                public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName, string layoutName) { foreach (var m in all) if (m.controllerType == controllerType && Cat(m, categoryName) && Lay(m, layoutName)) m.enabled = state; }
                public void SetMapsEnabled(bool state, ControllerType controllerType, int controllerId, string categoryName) { foreach (var m in all) if (m.controllerType == controllerType && m.controllerId == controllerId && Cat(m, categoryName)) m.enabled = state; }
                public void SetAllMapsEnabled(bool state) { foreach (var m in all) m.enabled = state; }
                /// <summary>
                /// userAssignableOnly is ignored: ClearMaps removes every map of the type and
                /// ClearAllMaps removes every map. Rewired, when the flag is true, keeps the maps
                /// that are not user-assignable.
                /// </summary>
                public void ClearMaps(ControllerType controllerType, bool userAssignableOnly) => all.RemoveAll(m => m.controllerType == controllerType);
                public void ClearAllMaps(bool userAssignableOnly) => all.Clear();
                public void AddMap(Controller controller, ControllerMap map) { map.controllerType = controller.type; map.controllerId = controller.id; all.Add(map); }
                public bool RemoveMap(ControllerType controllerType, int controllerId, int mapId) => all.RemoveAll(m => m.id == mapId) > 0;
                public void LoadDefaultMaps(ControllerType controllerType) => ReInput.LoadDefaultMaps(player, controllerType);
                /// <summary>
                /// LoadMap ignores the controller id, category and layout. It reloads all default
                /// maps of the controller type through ReInput.LoadDefaultMaps, replacing every map
                /// of that type the player has. Rewired loads just the one named map for that
                /// controller.
                /// </summary>
                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName) => ReInput.LoadDefaultMaps(player, controllerType);
                public void LoadMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName, bool startEnabled) => ReInput.LoadDefaultMaps(player, controllerType);
                public ActionElementMap GetFirstElementMapWithAction(int actionId, bool skipDisabledMaps) => all.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.elements).FirstOrDefault(e => e.actionId == actionId);
                public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps) => all.Where(m => m.controllerType == controllerType && (!skipDisabledMaps || m.enabled)).SelectMany(m => m.elements).FirstOrDefault(e => e.actionId == actionId);
                public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps) => all.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.elements).Where(e => e.actionId == actionId).ToList();
                public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps) => all.Where(m => m.controllerType == controllerType && (!skipDisabledMaps || m.enabled)).SelectMany(m => m.elements).Where(e => e.actionId == actionId).ToList();
            }
        }

        // ---- action values ----
        internal IEnumerable<(Controller c, ControllerMap m, ActionElementMap e)> Sources(int actionId)
        {
            foreach (var c in controllers.Controllers)
            {
                if (!c.enabled || !c.isConnected) continue;
                foreach (var m in controllers.maps.all)
                {
                    if (!m.enabled || m.controllerType != c.type || m.controllerId != c.id) continue;
                    foreach (var e in m.elements) if (e.enabled && e.actionId == actionId) yield return (c, m, e);
                }
            }
        }
        internal static float Contribution(Controller c, ActionElementMap e, int frame)
        {
            float raw = c.ValueAt(e.elementIdentifierId, frame);
            float sign = e.axisContribution == Pole.Negative ? -1f : 1f;
            if (e.elementType == ControllerElementType.Axis)
            {
                if (e.invert) raw = -raw;
                switch (e.axisRange)
                {
                    case AxisRange.Full: return raw;
                    case AxisRange.Positive: return Math.Max(raw, 0f) * sign;
                    default: return Math.Max(-raw, 0f) * sign;
                }
            }
            return raw * sign;
        }
        // Like Rewired, action values are read once per frame (at the frame's start, before any script runs): map and
        // controller changes made during a frame count from the next frame on. A short history serves Down/Up/timed queries.
        const int History = 128;
        readonly Dictionary<int, Dictionary<int, float>> snapshots = new Dictionary<int, Dictionary<int, float>>();
        internal void Snapshot(int frame)
        {
            var snap = new Dictionary<int, float>();
            foreach (var a in ReInput.mapping.actions) snap[a.id] = 0f;
            foreach (var c in controllers.Controllers)
            {
                if (!c.enabled || !c.isConnected) continue;
                foreach (var m in controllers.maps.all)
                {
                    if (!m.enabled || m.controllerType != c.type || m.controllerId != c.id) continue;
                    foreach (var e in m.elements)
                    {
                        if (!e.enabled) continue;
                        float v = Contribution(c, e, frame);
                        if (!snap.TryGetValue(e.actionId, out var best) || Math.Abs(v) > Math.Abs(best)) snap[e.actionId] = v;
                    }
                }
            }
            snapshots[frame] = snap;
            snapshots.Remove(frame - History);
        }
        internal float ValueAt(int actionId, int frame)
        {
            if (snapshots.TryGetValue(frame, out var snap) && snap.TryGetValue(actionId, out var v)) return v;
            return Live(actionId, frame);
        }
        float Live(int actionId, int frame)
        {
            float best = 0f;
            foreach (var (c, _, e) in Sources(actionId)) { float v = Contribution(c, e, frame); if (Math.Abs(v) > Math.Abs(best)) best = v; }
            return best;
        }
        static int Id(string actionName) { var a = ReInput.mapping.GetAction(actionName); if (a == null) { Debug.LogError("Rewired: no action named '" + actionName + "'"); return -1; } return a.id; }
        int F => Time.frameCount;
        bool On(int a, int f) => ValueAt(a, f) > 0.5f;
        bool OnNeg(int a, int f) => ValueAt(a, f) < -0.5f;
        public bool GetButton(int actionId) => On(actionId, F);
        public bool GetButton(string actionName) => GetButton(Id(actionName));
        public bool GetButtonDown(int actionId) => On(actionId, F) && !On(actionId, F - 1);
        public bool GetButtonDown(string actionName) => GetButtonDown(Id(actionName));
        public bool GetButtonUp(int actionId) => !On(actionId, F) && On(actionId, F - 1);
        public bool GetButtonUp(string actionName) => GetButtonUp(Id(actionName));
        public bool GetButtonPrev(int actionId) => On(actionId, F - 1);
        public bool GetButtonPrev(string actionName) => GetButtonPrev(Id(actionName));
        public bool GetNegativeButton(int actionId) => OnNeg(actionId, F);
        public bool GetNegativeButton(string actionName) => GetNegativeButton(Id(actionName));
        public bool GetNegativeButtonDown(int actionId) => OnNeg(actionId, F) && !OnNeg(actionId, F - 1);
        public bool GetNegativeButtonDown(string actionName) => GetNegativeButtonDown(Id(actionName));
        public bool GetNegativeButtonUp(int actionId) => !OnNeg(actionId, F) && OnNeg(actionId, F - 1);
        public bool GetButtonDoubleClick(int actionId) => GetButtonDoublePressDown(actionId);
        public bool GetButtonDoublePressDown(int actionId) => GetButtonDoublePressDown(actionId, 0.3f);
        public bool GetButtonDoublePressDown(int actionId, float speed)
        {
            if (!GetButtonDown(actionId)) return false;
            int window = (int)Math.Ceiling(speed / Time.FrameStep);
            for (int f = F - 1; f >= Math.Max(1, F - window); f--) if (On(actionId, f) && !On(actionId, f - 1)) return true;
            return false;
        }
        public bool GetButtonDoublePressDown(string actionName) => GetButtonDoublePressDown(Id(actionName));
        public bool GetButtonDoublePressHold(int actionId) => GetButton(actionId) && GetButtonDoublePressDown(actionId);
        public float GetButtonTimePressed(int actionId)
        {
            if (!On(actionId, F)) return 0f;
            int f = F; while (f > 0 && On(actionId, f - 1)) f--;
            return (F - f) * Time.FrameStep;
        }
        public float GetButtonTimePressed(string actionName) => GetButtonTimePressed(Id(actionName));
        public float GetButtonTimeUnpressed(int actionId)
        {
            if (On(actionId, F)) return 0f;
            int f = F; while (f > 0 && F - f < 36000 && !On(actionId, f - 1)) f--;
            return (F - f) * Time.FrameStep;
        }
        public bool GetButtonTimedPress(int actionId, float time) => GetButton(actionId) && GetButtonTimePressed(actionId) >= time;
        public bool GetButtonTimedPressDown(int actionId, float time) => GetButton(actionId) && GetButtonTimePressed(actionId) >= time && GetButtonTimePressed(actionId) - Time.FrameStep < time;
        public bool GetButtonShortPress(int actionId) => GetButtonUp(actionId);
        /// <summary>
        /// The long press is fixed at one second here. Rewired takes the long-press time from the
        /// action's Input Behavior.
        /// </summary>
        public bool GetButtonLongPress(int actionId) => GetButtonTimedPress(actionId, 1f);
        /// <summary>
        /// The delay of 0.5 s and the repeat step of 0.1 s are fixed here. Rewired takes the repeat
        /// delay and rate from the Input Behavior. For example, held for 0.62 s at 60 frames a
        /// second, n is (0.62-0.5)/0.1 = 1, and p from 0.603 s is also 1, so this frame gives no
        /// repeat.
        /// </summary>
        public bool GetButtonRepeating(int actionId)
        {
            if (GetButtonDown(actionId)) return true;
            float t = GetButtonTimePressed(actionId); if (t < 0.5f) return false;
            int n = (int)((t - 0.5f) / 0.1f), p = (int)((t - Time.FrameStep - 0.5f) / 0.1f);
            return t - Time.FrameStep < 0.5f || n != p;
        }
        public bool GetAnyButton() => ReInput.mapping.Actions.Any(a => GetButton(a.id));
        public bool GetAnyButtonDown() => ReInput.mapping.Actions.Any(a => GetButtonDown(a.id));
        public bool GetAnyButtonUp() => ReInput.mapping.Actions.Any(a => GetButtonUp(a.id));
        public bool GetAnyNegativeButton() => ReInput.mapping.Actions.Any(a => GetNegativeButton(a.id));
        public float GetAxis(int actionId) => ValueAt(actionId, F);
        public float GetAxis(string actionName) => GetAxis(Id(actionName));
        public float GetAxisRaw(int actionId) => ValueAt(actionId, F);
        public float GetAxisRaw(string actionName) => GetAxisRaw(Id(actionName));
        public float GetAxisPrev(int actionId) => ValueAt(actionId, F - 1);
        public float GetAxisPrev(string actionName) => GetAxisPrev(Id(actionName));
        public float GetAxisDelta(int actionId) => GetAxis(actionId) - GetAxisPrev(actionId);
        public float GetAxisTimeActive(int actionId) { if (GetAxis(actionId) == 0) return 0; int f = F; while (f > 0 && ValueAt(actionId, f - 1) != 0) f--; return (F - f) * Time.FrameStep; }
        /// <summary>
        /// When the axis is idle this gives Time.unscaledTime, the time since start, not how long
        /// the axis has been at zero. Rewired gives the time since the axis was last active.
        /// </summary>
        public float GetAxisTimeInactive(int actionId) => GetAxis(actionId) != 0 ? 0f : Time.unscaledTime;
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));
        public Vector2 GetAxis2D(string xAxisActionName, string yAxisActionName) => new Vector2(GetAxis(xAxisActionName), GetAxis(yAxisActionName));
        public Vector2 GetAxis2DRaw(int xAxisActionId, int yAxisActionId) => GetAxis2D(xAxisActionId, yAxisActionId);
        public Vector2 GetAxis2DPrev(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxisPrev(xAxisActionId), GetAxisPrev(yAxisActionId));
        public IList<InputActionSourceData> GetCurrentInputSources(int actionId)
            => Sources(actionId).Where(s => Math.Abs(Contribution(s.c, s.e, F)) > 0.5f).Select(s => new InputActionSourceData { controller = s.c, controllerMap = s.m, actionElementMap = s.e }).ToList();
        public IList<InputActionSourceData> GetCurrentInputSources(string actionName) => GetCurrentInputSources(Id(actionName));
        public int GetCurrentInputSources(int actionId, List<InputActionSourceData> results) { results.Clear(); results.AddRange(GetCurrentInputSources(actionId)); return results.Count; }
        public bool GetButtonSinglePressDown(int actionId) => GetButtonDown(actionId);
        public override string ToString() => name;
    }

    public static class ReInput
    {
        public sealed class PlayerHelper
        {
            internal readonly List<Player> players = new List<Player>();
            internal Player system;
            public int playerCount => players.Count;
            public int allPlayerCount => players.Count + 1;
            public IList<Player> Players => players.ToList();
            public IList<Player> AllPlayers { get { var l = new List<Player> { system }; l.AddRange(players); return l; } }
            public IList<Player> SystemPlayer => new List<Player> { system };
            public Player GetPlayer(int playerId) => playerId == system.id ? system : players.FirstOrDefault(p => p.id == playerId);
            public Player GetPlayer(string name) => name == system.name ? system : players.FirstOrDefault(p => p.name == name);
            public Player GetSystemPlayer() => system;
        }
        public sealed class ControllerHelper
        {
            internal readonly Keyboard keyboard = new Keyboard { id = 0 };
            internal readonly Mouse mouse = new Mouse { id = 0 };
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            public PollingHelper polling { get; } = new PollingHelper();
            public ConflictCheckingHelper conflictChecking { get; } = new ConflictCheckingHelper();
            public Keyboard Keyboard => keyboard;
            public Mouse Mouse => mouse;
            public IList<Joystick> Joysticks => joysticks.ToList();
            public int joystickCount => joysticks.Count;
            public int controllerCount => joysticks.Count + 2;
            public int customControllerCount => 0;
            public IEnumerable<Controller> Controllers { get { yield return keyboard; yield return mouse; foreach (var j in joysticks.ToList()) yield return j; } }
            public IList<Controller> GetControllers(ControllerType type) => Controllers.Where(c => c.type == type).ToList();
            public Controller GetController(ControllerType controllerType, int controllerId) => Controllers.FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
            public T GetController<T>(int controllerId) where T : Controller => Controllers.OfType<T>().FirstOrDefault(c => c.id == controllerId);
            public Controller GetLastActiveController() => Controllers.Select(c => (c, f: c.LastActiveFrame())).Where(x => x.f >= 0).OrderByDescending(x => x.f).Select(x => x.c).FirstOrDefault();
            public Controller GetLastActiveController(ControllerType type) => Controllers.Where(c => c.type == type).Select(c => (c, f: c.LastActiveFrame())).Where(x => x.f >= 0).OrderByDescending(x => x.f).Select(x => x.c).FirstOrDefault();
            public ControllerType GetLastActiveControllerType() => GetLastActiveController()?.type ?? ControllerType.Keyboard;
            public bool GetAnyButton() => Controllers.Any(c => c.GetAnyButton());
            public bool GetAnyButtonDown() => Controllers.Any(c => c.GetAnyButtonDown());
            public bool IsControllerAssigned(ControllerType type, int id) => ReInput.players.AllPlayers.Any(p => p.controllers.ContainsController(type, id));
            public bool IsJoystickAssigned(Joystick joystick) => ReInput.players.Players.Any(p => p.controllers.ContainsController(joystick));
            /// <summary>
            /// This stub's AutoAssignJoysticks does nothing. Rewired's assigns unassigned joysticks
            /// to players by its auto-assignment settings.
            /// </summary>
            public void AutoAssignJoysticks() { }
        }
        public sealed class ConflictCheckingHelper
        {
            /// <summary>
            /// Conflict checking in this stub never finds a conflict and never removes anything.
            /// Rewired checks the assignment against the player's existing element maps and can
            /// report or remove clashing ones.
            /// </summary>
            public IEnumerable<ElementAssignmentConflictInfo> ElementAssignmentConflicts(ElementAssignmentConflictCheck check) => Enumerable.Empty<ElementAssignmentConflictInfo>();
            public bool DoesElementAssignmentConflict(ElementAssignmentConflictCheck check) => false;
            public bool RemoveElementAssignmentConflicts(ElementAssignmentConflictCheck check) => false;
        }
        public sealed class PollingHelper
        {
            static IEnumerable<ControllerPollingInfo> Poll(IEnumerable<Controller> controllers, bool buttons, bool axes, bool downOnly)
            {
                int f = Time.frameCount;
                foreach (var c in controllers)
                    foreach (var e in c.ElementIds)
                    {
                        bool axis = c.IsAxisElement(e);
                        if (axis ? !axes : !buttons) continue;
                        float v = c.ValueAt(e, f);
                        bool on = axis ? Math.Abs(v) > 0.7f : v > 0.5f;
                        if (!on) continue;
                        if (downOnly && (axis ? Math.Abs(c.ValueAt(e, f - 1)) > 0.7f : c.ValueAt(e, f - 1) > 0.5f)) continue;
                        yield return new ControllerPollingInfo
                        {
                            success = true, controllerId = c.id, controllerName = c.name, controllerType = c.type, elementType = axis ? ControllerElementType.Axis : ControllerElementType.Button,
                            elementIdentifierId = e, elementIdentifierName = c.ElementName(e), axisValue = v, axisPole = v < 0 ? Pole.Negative : Pole.Positive,
                            keyboardKey = c.type == ControllerType.Keyboard ? (KeyCode)e : KeyCode.None
                        };
                    }
            }
            static ControllerPollingInfo First(IEnumerable<ControllerPollingInfo> e) { foreach (var x in e) return x; return default; }
            static IEnumerable<Controller> One(ControllerType t, int id) { var c = ReInput.controllers.GetController(t, id); return c == null ? new Controller[0] : new[] { c }; }
            IEnumerable<Controller> All => ReInput.controllers.Controllers;
            IEnumerable<Controller> OfType(ControllerType t) => All.Where(c => c.type == t);
            public ControllerPollingInfo PollControllerForFirstButtonDown(ControllerType controllerType, int controllerId) => First(Poll(One(controllerType, controllerId), true, false, true));
            public ControllerPollingInfo PollControllerForFirstButton(ControllerType controllerType, int controllerId) => First(Poll(One(controllerType, controllerId), true, false, false));
            public ControllerPollingInfo PollControllerForFirstAxis(ControllerType controllerType, int controllerId) => First(Poll(One(controllerType, controllerId), false, true, false));
            public ControllerPollingInfo PollControllerForFirstElement(ControllerType controllerType, int controllerId) => First(Poll(One(controllerType, controllerId), true, true, false));
            public ControllerPollingInfo PollControllerForFirstElementDown(ControllerType controllerType, int controllerId) => First(Poll(One(controllerType, controllerId), true, true, true));
            public ControllerPollingInfo PollAllControllersForFirstButton() => First(Poll(All, true, false, false));
            public ControllerPollingInfo PollAllControllersForFirstButtonDown() => First(Poll(All, true, false, true));
            public ControllerPollingInfo PollAllControllersForFirstAxis() => First(Poll(All, false, true, false));
            public ControllerPollingInfo PollAllControllersForFirstElement() => First(Poll(All, true, true, false));
            public ControllerPollingInfo PollAllControllersForFirstElementDown() => First(Poll(All, true, true, true));
            public ControllerPollingInfo PollAllControllersOfTypeForFirstElement(ControllerType controllerType) => First(Poll(OfType(controllerType), true, true, false));
            public ControllerPollingInfo PollAllControllersOfTypeForFirstElementDown(ControllerType controllerType) => First(Poll(OfType(controllerType), true, true, true));
            public ControllerPollingInfo PollAllControllersOfTypeForFirstButtonDown(ControllerType controllerType) => First(Poll(OfType(controllerType), true, false, true));
            public ControllerPollingInfo PollAllControllersOfTypeForFirstAxis(ControllerType controllerType) => First(Poll(OfType(controllerType), false, true, false));
            public IEnumerable<ControllerPollingInfo> PollAllControllersForAllElementsDown() => Poll(All, true, true, true).ToList();
            public IEnumerable<ControllerPollingInfo> PollControllerForAllElementsDown(ControllerType controllerType, int controllerId) => Poll(One(controllerType, controllerId), true, true, true).ToList();
            public IEnumerable<ControllerPollingInfo> PollAllControllersForAllButtonsDown() => Poll(All, true, false, true).ToList();
            public IEnumerable<ControllerPollingInfo> PollAllControllersForAllAxes() => Poll(All, false, true, false).ToList();
        }
        public sealed class MappingHelper
        {
            internal readonly List<InputAction> actions = new List<InputAction>();
            internal readonly List<InputCategory> actionCategories = new List<InputCategory>();
            internal readonly List<InputMapCategory> mapCategories = new List<InputMapCategory>();
            internal readonly List<InputLayout> layouts = new List<InputLayout>();
            public IList<InputAction> Actions => actions.ToList();
            public IList<InputCategory> ActionCategories => actionCategories.ToList();
            public IList<InputMapCategory> MapCategories => mapCategories.ToList();
            public InputAction GetAction(int actionId) => actions.FirstOrDefault(a => a.id == actionId);
            public InputAction GetAction(string actionName) => actions.FirstOrDefault(a => a.name == actionName);
            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;
            public IEnumerable<InputAction> ActionsInCategory(string categoryName) { var c = actionCategories.FirstOrDefault(x => x.name == categoryName); return c == null ? Enumerable.Empty<InputAction>() : actions.Where(a => a.categoryId == c.id).ToList(); }
            public IEnumerable<InputAction> ActionsInCategory(int categoryId) => actions.Where(a => a.categoryId == categoryId).ToList();
            public InputCategory GetActionCategory(string name) => actionCategories.FirstOrDefault(c => c.name == name);
            public InputCategory GetActionCategory(int id) => actionCategories.FirstOrDefault(c => c.id == id);
            public InputMapCategory GetMapCategory(string name) => mapCategories.FirstOrDefault(c => c.name == name);
            public InputMapCategory GetMapCategory(int id) => mapCategories.FirstOrDefault(c => c.id == id);
            public int GetMapCategoryId(string name) => GetMapCategory(name)?.id ?? -1;
            /// <summary>
            /// The controller type is ignored, and a layout is matched by name alone. Rewired keeps
            /// separate layout lists for keyboards, mice and joysticks.
            /// </summary>
            public InputLayout GetLayout(ControllerType controllerType, string name) => layouts.FirstOrDefault(l => l.name == name);
            public int GetLayoutId(ControllerType controllerType, string name) => GetLayout(controllerType, name)?.id ?? -1;
            internal string MapCategoryName(int id) => mapCategories.FirstOrDefault(c => c.id == id)?.name;
            internal string LayoutName(int id) => layouts.FirstOrDefault(l => l.id == id)?.name;
            internal int CategoryId(string name, bool map)
            {
                if (map) { var c = mapCategories.FirstOrDefault(x => x.name == name); if (c == null) { c = new InputMapCategory { id = mapCategories.Count, name = name, descriptiveName = name }; mapCategories.Add(c); } return c.id; }
                var a = actionCategories.FirstOrDefault(x => x.name == name); if (a == null) { a = new InputCategory { id = actionCategories.Count, name = name, descriptiveName = name }; actionCategories.Add(a); } return a.id;
            }
            internal int LayoutId(string name) { var l = layouts.FirstOrDefault(x => x.name == name); if (l == null) { l = new InputLayout { id = layouts.Count, name = name, descriptiveName = name }; layouts.Add(l); } return l.id; }
        }
        public sealed class TimeHelper
        {
            public float unscaledTime => Time.unscaledTime;
            public float unscaledDeltaTime => Time.unscaledDeltaTime;
            public int frameCount => Time.frameCount;
        }
        public sealed class ConfigHelper { public bool useXInput { get; set; } = true; public UpdateLoopType updateLoop { get; set; } public bool autoAssignJoysticks { get; set; } = true; }

        static PlayerHelper s_Players; static ControllerHelper s_Controllers; static MappingHelper s_Mapping;
        static readonly TimeHelper s_Time = new TimeHelper();
        static readonly ConfigHelper s_Config = new ConfigHelper();
        static bool s_Loading;
        static ReInput() { Runtime.OnReset += ResetAll; Engine.AddFrameStartHook(SnapshotAll); }
        static void SnapshotAll()
        {
            if (s_Players == null) return;
            int f = Time.frameCount;
            foreach (var p in s_Players.AllPlayers) p.Snapshot(f);
        }
        static void Ensure() { if (s_Players == null && !s_Loading) Load(); }
        /// <summary>
        /// Reading isReady here builds ReInput from the map file on first use and then always
        /// answers true. Rewired's isReady is false until its Input Manager has initialized.
        /// </summary>
        public static bool isReady { get { Ensure(); return true; } }
        public static PlayerHelper players { get { Ensure(); return s_Players; } }
        public static ControllerHelper controllers { get { Ensure(); return s_Controllers; } }
        public static MappingHelper mapping { get { Ensure(); return s_Mapping; } }
        public static TimeHelper time => s_Time;
        public static ConfigHelper configuration => s_Config;
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action InitializedEvent;
        /// <summary>
        /// ShutDownEvent and EditorRecompileEvent can be subscribed to, but this stub never raises
        /// them. Rewired raises ShutDownEvent when it shuts down.
        /// </summary>
        public static event Action ShutDownEvent;
        public static event Action EditorRecompileEvent;
        public static bool unityJoystickIdentificationRequired => false;
        public static void Reset() { }

        internal static void RaiseConnected(ControllerStatusChangedEventArgs a) => ControllerConnectedEvent?.Invoke(a);
        internal static void RaisePreDisconnect(ControllerStatusChangedEventArgs a) => ControllerPreDisconnectEvent?.Invoke(a);
        internal static void RaiseDisconnected(ControllerStatusChangedEventArgs a) => ControllerDisconnectedEvent?.Invoke(a);
        static void ResetAll()
        {
            s_Players = null; s_Controllers = null; s_Mapping = null; Devices.joyValues.Clear();
            ControllerConnectedEvent = null; ControllerPreDisconnectEvent = null; ControllerDisconnectedEvent = null; InitializedEvent = null;
        }

        // ---- the default map file ----
        static JsonDocument s_Doc;
        internal static string MapFile => Path.Combine(Runtime.ResourcesRoot, "Rewired", "DefaultMaps.json");
        static void Load()
        {
            s_Loading = true;
            try
            {
                s_Players = new PlayerHelper(); s_Controllers = new ControllerHelper(); s_Mapping = new MappingHelper();
                s_Players.system = new Player { id = 9999999, name = "SYSTEM", descriptiveName = "System", isSystem = true };
                if (!File.Exists(MapFile)) { Debug.LogWarning("Rewired: no map file at " + MapFile); return; }
                s_Doc?.Dispose();
                s_Doc = JsonDocument.Parse(File.ReadAllText(MapFile), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                var root = s_Doc.RootElement;
                foreach (var a in root.GetProperty("actions").EnumerateArray())
                    s_Mapping.actions.Add(new InputAction
                    {
                        id = a.GetProperty("id").GetInt32(), name = a.GetProperty("name").GetString(),
                        descriptiveName = a.TryGetProperty("descriptiveName", out var dn) ? dn.GetString() : a.GetProperty("name").GetString(),
                        type = a.TryGetProperty("type", out var t) && t.GetString() == "Axis" ? InputActionType.Axis : InputActionType.Button,
                        categoryId = s_Mapping.CategoryId(a.TryGetProperty("category", out var c) ? c.GetString() : "Default", false),
                        positiveDescriptiveName = a.TryGetProperty("positiveDescriptiveName", out var pn) ? pn.GetString() : "",
                        negativeDescriptiveName = a.TryGetProperty("negativeDescriptiveName", out var nn) ? nn.GetString() : "",
                    });
                foreach (var p in root.GetProperty("players").EnumerateArray())
                {
                    bool sys = p.TryGetProperty("system", out var s) && s.GetBoolean();
                    var player = sys ? s_Players.system : new Player();
                    if (!sys) s_Players.players.Add(player);
                    player.id = p.TryGetProperty("id", out var pid) ? pid.GetInt32() : player.id;
                    player.name = p.TryGetProperty("name", out var pnm) ? pnm.GetString() : player.name;
                    player.descriptiveName = p.TryGetProperty("descriptiveName", out var pdn) ? pdn.GetString() : player.name;
                    player.isPlaying = p.TryGetProperty("isPlaying", out var ip) && ip.GetBoolean();
                    player.controllers.m_HasMouse = p.TryGetProperty("hasMouse", out var hm) && hm.GetBoolean();
                    player.controllers.m_HasKeyboard = !p.TryGetProperty("hasKeyboard", out var hk) || hk.GetBoolean();
                    foreach (var type in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick }) LoadDefaultMaps(player, type);
                }
            }
            catch (Exception e) { Debug.LogError("Rewired: cannot read " + MapFile + ": " + e.Message); }
            finally { s_Loading = false; }
            InitializedEvent?.Invoke();
        }
        internal static void LoadDefaultMaps(Player player, ControllerType type)
        {
            if (s_Doc == null) return;
            var root = s_Doc.RootElement;
            var pe = root.GetProperty("players").EnumerateArray().FirstOrDefault(p => (p.TryGetProperty("system", out var s) && s.GetBoolean() && player.isSystem) || (p.TryGetProperty("name", out var n) && n.GetString() == player.name && !player.isSystem));
            if (pe.ValueKind != JsonValueKind.Object || !pe.TryGetProperty("maps", out var maps)) return;
            var helper = player.controllers.maps;
            helper.all.RemoveAll(m => m.controllerType == type);
            if (type == ControllerType.Joystick) player.mapDefs.Clear();
            foreach (var pm in maps.EnumerateArray())
            {
                var mt = (ControllerType)Enum.Parse(typeof(ControllerType), pm.GetProperty("type").GetString());
                if (mt != type) continue;
                string cat = pm.GetProperty("category").GetString(), lay = pm.TryGetProperty("layout", out var l) ? l.GetString() : "Default";
                bool enabled = !pm.TryGetProperty("enabled", out var en) || en.GetBoolean();
                var def = root.GetProperty("maps").EnumerateArray().FirstOrDefault(m => m.GetProperty("type").GetString() == type.ToString() && m.GetProperty("category").GetString() == cat && (m.TryGetProperty("layout", out var ml) ? ml.GetString() : "Default") == lay);
                ControllerMap map = type == ControllerType.Keyboard ? new KeyboardMap() : type == ControllerType.Mouse ? new MouseMap() : (ControllerMap)new JoystickMap();
                map.controllerType = type; map.categoryId = s_Mapping.CategoryId(cat, true); map.layoutId = s_Mapping.LayoutId(lay); map.name = cat; map.enabled = enabled; map.player = player;
                if (def.ValueKind == JsonValueKind.Object)
                    foreach (var el in def.GetProperty("elements").EnumerateArray())
                    {
                        var action = s_Mapping.GetAction(el.GetProperty("action").GetString());
                        if (action == null) { Debug.LogWarning("Rewired map: unknown action " + el.GetProperty("action").GetString()); continue; }
                        string elName = el.TryGetProperty("key", out var k) ? k.GetString() : el.GetProperty("element").GetString();
                        int elId = Devices.ElementId(type, elName);
                        if (elId < 0) { Debug.LogWarning("Rewired map: unknown element " + elName); continue; }
                        var pole = el.TryGetProperty("pole", out var po) && po.GetString() == "Negative" ? Pole.Negative : Pole.Positive;
                        var range = el.TryGetProperty("range", out var r) ? (AxisRange)Enum.Parse(typeof(AxisRange), r.GetString()) : AxisRange.Full;
                        ElementAssignment a = type == ControllerType.Keyboard ? new ElementAssignment((KeyCode)elId, ModifierKeyFlags.None, action.id, pole)
                            : Devices.IsAxis(type, elId) ? new ElementAssignment(elId, range, action.id, pole) : new ElementAssignment(elId, action.id, pole);
                        if (el.TryGetProperty("invert", out var inv)) a.invert = inv.GetBoolean();
                        map.CreateElementMap(a);
                    }
                if (type == ControllerType.Joystick)
                {
                    player.mapDefs.Add(map);
                    foreach (var j in player.controllers.joysticks) helper.all.Add(map.Copy(ControllerType.Joystick, j.id));
                }
                else helper.all.Add(map);
            }
        }
    }

    public struct ElementAssignmentConflictCheck
    {
        public int playerId; public int actionId; public ControllerType controllerType; public int controllerId; public int controllerMapId; public int elementMapId; public int elementIdentifierId; public AxisRange axisRange; public KeyCode keyboardKey; public ModifierKeyFlags modifierKeyFlags; public Pole axisContribution;
    }
    public struct ElementAssignmentConflictInfo { public bool isConflict; public int playerId; public int actionId; public ControllerType controllerType; public int controllerId; public int elementMapId; }

    /// <summary>The Rewired Input Manager component: holds the user data (config vars).</summary>
    public class InputManager : MonoBehaviour
    {
        public Rewired.Data.UserData userData = new Rewired.Data.UserData();
        public static bool isReady => ReInput.isReady;
    }
    public class InputManager_Base : MonoBehaviour { public Rewired.Data.UserData userData = new Rewired.Data.UserData(); }
}

namespace Rewired.Data
{
    [Serializable] public class ConfigVars { public bool useXInput = true; public bool autoAssignJoysticks = true; public bool assignJoysticksToPlayingPlayersOnly; public bool disableKeyboard; public bool alwaysUseUnityInput; public Rewired.UpdateLoopType updateLoop; }
    [Serializable] public class UserData { public ConfigVars ConfigVars { get; } = new ConfigVars(); public int GetActionId(string name) => Rewired.ReInput.mapping.GetActionId(name); }
    public class ControllerDataFiles : UnityEngine.ScriptableObject { }
}

namespace Rewired.Platforms
{
    public enum Platform { Unknown = 0, Windows = 1, OSX = 2, Linux = 3, XboxOne = 11, PS4 = 12, Switch = 17 }
    public enum EditorPlatform { None = 0, Windows = 1, OSX = 2, Linux = 3 }
}

namespace Rewired.ControllerExtensions
{
    public sealed class DualShock4Extension : Rewired.ControllerExtension
    {
        public Color lightColor { get; private set; }
        public void SetLightColor(Color color) { lightColor = color; }
        public void SetLightColor(float red, float green, float blue) { lightColor = new Color(red, green, blue); }
        /// <summary>
        /// In this stub the light-flash, vibration and stop calls do nothing, and only
        /// SetLightColor keeps a value. In Rewired they drive the DualShock 4's light bar and
        /// motors.
        /// </summary>
        public void SetLightFlash(float flashOnDuration, float flashOffDuration) { }
        public void StopLightFlash() { }
        public void SetVibration(int motorIndex, float motorLevel) { }
        public void StopVibration() { }
        /// <summary>
        /// The battery level is fixed at 1 here, where Rewired reports the controller's actual
        /// charge.
        /// </summary>
        public float batteryLevel => 1f;
    }
}

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class ActionIdFieldInfoAttribute : Attribute { public string categoryName; public string friendlyName; }
    [AttributeUsage(AttributeTargets.Field)] public sealed class PlayerIdFieldInfoAttribute : Attribute { public string friendlyName; }
}

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : UnityEngine.EventSystems.StandaloneInputModule
    {
        public bool useAllRewiredGamePlayers { get; set; }
        public bool useRewiredSystemPlayer { get; set; }
        public int[] RewiredPlayerIds { get; set; } = new int[0];
        public bool usePlayingPlayersOnly { get; set; }
        public bool moveOneElementPerAxisPress { get; set; }
        public bool allowMouseInput { get; set; } = true;
        public void AddRewiredPlayerId(int id) { RewiredPlayerIds = RewiredPlayerIds.Concat(new[] { id }).Distinct().ToArray(); }
        public void RemoveRewiredPlayerId(int id) { RewiredPlayerIds = RewiredPlayerIds.Where(x => x != id).ToArray(); }
        public void SetRewiredPlayerIds(int[] ids) { RewiredPlayerIds = ids ?? new int[0]; }
    }
    public class RewiredEventSystem : UnityEngine.EventSystems.EventSystem { }
    public class PlayerPointerEventData : UnityEngine.EventSystems.PointerEventData { public PlayerPointerEventData(UnityEngine.EventSystems.EventSystem es) : base(es) { } public int playerId { get; set; } }
}

namespace UnityEngine.StandIn
{
    /// <summary>The stand-in joysticks (Rewired gamepads): attach/detach devices and drive their elements frame by frame.</summary>
    public static class Joysticks
    {
        static int nextId;
        /// <summary>Connects a gamepad; raises ReInput.ControllerConnectedEvent. Returns its id.</summary>
        public static int Attach(string name = "Gamepad")
        {
            // Connecting a gamepad here only adds it to ReInput.controllers and raises the
            // connected event; no player gets it until code calls AddController. Rewired, with
            // joystick auto-assignment on, gives a newly connected joystick to a player by itself.
            var j = new Rewired.Joystick(nextId++, name);
            Rewired.ReInput.controllers.joysticks.Add(j);
            Rewired.ReInput.RaiseConnected(new Rewired.ControllerStatusChangedEventArgs(name, j.id, Rewired.ControllerType.Joystick));
            return j.id;
        }
        /// <summary>Disconnects a gamepad (pre-disconnect event, removal from players, disconnected event).</summary>
        public static void Detach(int id)
        {
            var j = Rewired.ReInput.controllers.GetController<Rewired.Joystick>(id); if (j == null) return;
            var args = new Rewired.ControllerStatusChangedEventArgs(j.name, id, Rewired.ControllerType.Joystick);
            Rewired.ReInput.RaisePreDisconnect(args);
            foreach (var p in Rewired.ReInput.players.AllPlayers) p.controllers.RemoveController(j);
            Rewired.ReInput.controllers.joysticks.Remove(j); j.isConnected = false;
            Rewired.ReInput.RaiseDisconnected(args);
        }
        static int Start => Time.frameCount + 1;
        /// <summary>Holds a gamepad button (name from Joystick.ElementNames) for one frame: the next frame to run.</summary>
        public static void Press(int id, string element) => Hold(id, element, 1);
        public static void Hold(int id, string element, int frames)
        {
            int e = Rewired.Devices.ElementId(Rewired.ControllerType.Joystick, element); if (e < 0) { Debug.LogWarning("Joysticks: unknown element " + element); return; }
            Rewired.Devices.SetJoystick(id, e, Start, 1f); Rewired.Devices.SetJoystick(id, e, Start + Math.Max(1, frames), 0f);
        }
        /// <summary>Sets an axis (-1..1) from the next frame on, until set again.</summary>
        public static void SetAxis(int id, string element, float value)
        {
            int e = Rewired.Devices.ElementId(Rewired.ControllerType.Joystick, element); if (e < 0) { Debug.LogWarning("Joysticks: unknown element " + element); return; }
            Rewired.Devices.SetJoystick(id, e, Start, Mathf.Clamp(value, -1f, 1f));
        }
        internal static void Reset() { nextId = 0; }
    }
}
