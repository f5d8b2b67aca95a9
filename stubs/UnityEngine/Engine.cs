// Stand-in for the Unity engine, written for this project: the player loop that Unity keeps inside
// the engine (messages, coroutines, scenes, cloning), and the few calls that the host side needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> delayedDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();
        static List<Component> pendingAwake = new List<Component>();
        static int deferDepth;
        static bool buildingAssets;
        static Action[] sceneBuilders = new Action[0];
        static string[] sceneNames = new string[0];
        static int pendingScene = -1;
        internal static int activeScene = -1;
        internal static int frame;

        /// <summary>Raised by AudioSource.Play, so the host can show what is heard.</summary>
        public static event Action<AudioSource> ClipPlayed;
        /// <summary>Exceptions thrown by the game's messages and coroutines; Unity logs them and goes on.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool QuitRequested { get; internal set; }

        /// <summary>Empties the engine: every object destroyed, time, input, scenes and events cleared.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) MarkDestroyed(go);
            objects.Clear();
            coroutines.Clear();
            delayedDestroys.Clear();
            shaders.Clear();
            touching.Clear();
            pendingAwake = new List<Component>();
            deferDepth = 0;
            buildingAssets = false;
            sceneBuilders = new Action[0];
            sceneNames = new string[0];
            pendingScene = -1;
            activeScene = -1;
            frame = 0;
            ClipPlayed = null;
            Errors.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Random.Reset();
            SceneManager.Reset();
            LayerMask.Reset();
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>Registers the scenes in build order: each builder creates that scene's objects.</summary>
        public static void RegisterScenes(params (string name, Action build)[] scenes)
        {
            sceneNames = Array.ConvertAll(scenes, s => s.name);
            sceneBuilders = Array.ConvertAll(scenes, s => s.build);
        }

        public static void LoadFirstScene() { LoadScene(0); }

        /// <summary>Builds a prefab: objects created in build are assets, outside every scene.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            bool before = buildingAssets;
            buildingAssets = true;
            try
            {
                GameObject go = new GameObject(name);
                build(go);
                return go;
            }
            finally { buildingAssets = before; }
        }

        public static Shader AddShader(string name)
        {
            Shader shader = new Shader { name = name };
            shaders[name] = shader;
            return shader;
        }

        internal static Shader FindShader(string name)
        {
            Shader shader;
            return shaders.TryGetValue(name, out shader) ? shader : null;
        }

        /// <summary>Holds an axis, button or key (a KeyCode name) at value; down marks this frame as its press.</summary>
        public static void SetInput(string name, float value, bool down = false) { Input.Set(name, value, down); }
        public static void ClearInput() { Input.Reset(); }

        /// <summary>Advances one frame of dt seconds of real time.</summary>
        public static void Step(float dt)
        {
            frame++;
            Time.Advance(dt);
            RunStarts();
            Physics.UpdateTriggers(touching);
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            RunCoroutines(false);
            foreach (AI.NavMeshAgent agent in FindObjectsOfType<AI.NavMeshAgent>())
                if (agent.enabled) agent.Simulate(Time.deltaTime);
            foreach (ParticleSystem system in FindObjectsOfType<ParticleSystem>())
                system.Simulate(Time.deltaTime);
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            RunCoroutines(true);
            for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                if (delayedDestroys[i].Value <= Time.time)
                {
                    Object obj = delayedDestroys[i].Key;
                    delayedDestroys.RemoveAt(i);
                    DestroyNow(obj);
                }
            Input.EndFrame();
            if (pendingScene >= 0)
            {
                RunStarts();
                int index = pendingScene;
                pendingScene = -1;
                LoadScene(index);
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in Behaviours())
                    if (!b.started && b.awoken && b.isActiveAndEnabled)
                    {
                        b.started = true;
                        any = true;
                        object result = Send(b, "Start");
                        if (result is IEnumerator routine) b.StartCoroutine(routine);
                    }
                if (!any) return;
            }
        }

        internal static List<GameObject> LiveObjects() { return new List<GameObject>(objects); }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in objects)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T self) found.Add(self);
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        // ---- objects and their messages ----

        internal static void Register(GameObject go)
        {
            go.isAsset = buildingAssets;
            go.sceneIndex = activeScene;
            if (!buildingAssets) objects.Add(go);
        }

        static bool IsLive(GameObject go) { return !go.isAsset && !go.destroyed; }

        internal static void Added(Component component)
        {
            if (!IsLive(component.go)) return;
            if (deferDepth > 0) pendingAwake.Add(component);
            else Wake(component);
        }

        static void Wake(Component component)
        {
            if (component is ParticleSystem system && component.go.activeInHierarchy) system.Awake();
            MonoBehaviour b = component as MonoBehaviour;
            if (b == null || b.destroyed || b.awoken || !b.go.activeInHierarchy) return;
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && b.go.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
        }

        static void BeginDefer() { deferDepth++; }

        static void EndDefer()
        {
            if (--deferDepth > 0) return;
            List<Component> list = pendingAwake;
            pendingAwake = new List<Component>();
            foreach (Component c in list) Wake(c);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.active == value) return;
            bool wasActive = go.activeInHierarchy;
            go.active = value;
            if (!IsLive(go) || wasActive == go.activeInHierarchy) return;
            foreach (GameObject member in Hierarchy(go))
            {
                if (member != go && !member.active) continue;
                foreach (Component c in member.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null) continue;
                    if (value)
                    {
                        if (!b.awoken) Wake(b);
                        else if (b.enabled) Send(b, "OnEnable");
                    }
                    else
                    {
                        if (b.awoken && b.enabled) Send(b, "OnDisable");
                        StopCoroutines(b);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || !IsLive(b.go) || !b.awoken || !b.go.activeInHierarchy) return;
            Send(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        static List<GameObject> Hierarchy(GameObject root)
        {
            List<GameObject> list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
                foreach (Transform child in list[i].transform.children) list.Add(child.gameObject);
            return list;
        }

        internal static object Send(Component target, string message, params object[] args)
        {
            if (args == null) args = new object[] { null };
            MethodInfo method = FindMessage(target.GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Console.Error.WriteLine(e.InnerException);
                return null;
            }
        }

        static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            MethodInfo found;
            if (messages.TryGetValue((type, message), out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Members))
                    if (m.Name == message && (m.GetParameters().Length == argCount || (argCount == 1 && m.GetParameters().Length == 0)))
                    {
                        found = m;
                        break;
                    }
            messages[(type, message)] = found;
            return found;
        }

        internal static void SendMessage(GameObject go, string message, object value)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled)
                {
                    MethodInfo method = FindMessage(b.GetType(), message, 1);
                    if (method != null) Send(b, message, value);
                }
        }

        internal static void Trigger(Collider self, Collider other, string message)
        {
            foreach (Component c in self.go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled && b.started)
                {
                    object result = Send(b, message, other);
                    if (result is IEnumerator routine) b.StartCoroutine(routine);
                }
        }

        // ---- destruction and persistence ----

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            delayedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) SetActive(go, false);
                foreach (GameObject member in Hierarchy(go))
                {
                    foreach (Component c in member.components)
                        if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
                    MarkDestroyed(member);
                    objects.Remove(member);
                }
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b.awoken && b.isActiveAndEnabled) Send(b, "OnDisable");
                    StopCoroutines(b);
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour b) StopCoroutines(b);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.go : target as GameObject;
            if (go != null && go.transform.parent == null) go.persistent = true;
        }

        // ---- scenes ----

        internal static string SceneName(int index) { return index >= 0 && index < sceneNames.Length ? sceneNames[index] : null; }
        internal static int SceneIndex(string name) { return Array.IndexOf(sceneNames, name); }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= sceneNames.Length)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded");
                return;
            }
            pendingScene = index;
        }

        static void LoadScene(int index)
        {
            int old = activeScene;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.persistent) DestroyNow(go);
            if (old >= 0) SceneManager.RaiseUnloaded(new Scene(old));
            activeScene = index;
            BeginDefer();
            try { sceneBuilders[index](); }
            finally { EndDefer(); }
            SceneManager.RaiseLoaded(new Scene(index));
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = frame;
            try
            {
                if (co.done || !co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.done = true;
                Errors.Add(e);
                Console.Error.WriteLine(e);
                return;
            }
            object wait = co.routine.Current;
            co.wait = wait;
            if (wait is WaitForSeconds seconds) co.resumeAt = Time.time + seconds.seconds;
            else if (wait is WaitForSecondsRealtime real) co.resumeAt = Time.unscaledTime + real.waitTime;
        }

        static bool Ready(Coroutine co)
        {
            object wait = co.wait;
            if (wait is WaitForSeconds) return Time.time >= co.resumeAt;
            if (wait is WaitForSecondsRealtime) return Time.unscaledTime >= co.resumeAt;
            if (wait is WaitUntil until) return until.predicate();
            if (wait is Coroutine other) return other.done;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.lastFrame == frame || (co.wait is WaitForEndOfFrame) != endOfFrame) continue;
                bool ready;
                try { ready = Ready(co); }
                catch (Exception e)
                {
                    co.done = true;
                    Errors.Add(e);
                    continue;
                }
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        // ---- cloning (Instantiate) ----

        internal static void InitializeSerialized(Component component)
        {
            for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(Members))
                {
                    if (!IsSerialized(field, false) || field.GetValue(component) != null) continue;
                    if (field.FieldType.IsArray)
                        field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
                    else if (IsSerializableClass(field.FieldType))
                        field.SetValue(component, Activator.CreateInstance(field.FieldType, true));
                }
        }

        static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type != typeof(string)
                && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerialized(FieldInfo field, bool engineType)
        {
            if (field.IsStatic || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
            return engineType || field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        internal static Object Clone(Object original)
        {
            GameObject source = original is Component comp ? comp.go : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            bool before = buildingAssets;
            buildingAssets = false;
            BeginDefer();
            try
            {
                GameObject copy = CloneObject(source, null, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                copy.name = source.name + "(Clone)";
                return map[original];
            }
            finally
            {
                buildingAssets = before;
                EndDefer();
            }
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.active = source.active;
            if (parent != null) copy.transform.SetParent(parent, false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.go = copy;
                copy.components.Add(clone);
                map[c] = clone;
                Added(clone);
            }
            foreach (Transform child in source.transform.children)
                CloneObject(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(Members))
                    if (IsSerialized(field, engineType) && !field.IsInitOnly)
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object obj)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            if (value is Delegate) return null;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.Assembly == typeof(Object).Assembly || IsSerializableClass(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        internal static void RaiseClipPlayed(AudioSource source)
        {
            if (ClipPlayed != null) ClipPlayed(source);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        public float waitTime;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}
