// Stand-in for the Unity engine's scene objects, messages, coroutines, game time and scene loads (UnityEngine,
// UnityEngine.SceneManagement), written from what the plug-in, the example and the tests call. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        // The object leaves the scene: its behaviours get OnDestroy and their coroutines stop.
        public static void Destroy(Object obj)
        {
            // Unity defers this to the frame's end and can destroy single components; here it is
            // immediate and for GameObjects only.
            if (!(obj is GameObject gameObject) || gameObject.destroyed) return;
            foreach (Component component in gameObject.components)
            {
                Engine.Send(component, "OnDestroy");
                component.destroyed = true;
            }
            gameObject.destroyed = true;
            GameObject.live.Remove(gameObject);
            Engine.coroutines.RemoveAll(c => ReferenceEquals(c.owner.gameObject, gameObject));
        }

        /// <summary>
        /// sortMode is ignored here; Unity sorts by instance ID when asked.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components.OfType<T>()).ToArray();

        // A copy of the GameObject with copies of its components' fields; Unity then calls their Awake.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            foreach (Component component in original.components)
            {
                Component clone = component is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(component.GetType()));
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(clone, field.GetValue(component));
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component component in copy.components)
                Engine.Send(component, "Awake");
            return copy;
        }
    }

    public enum FindObjectsSortMode { None, InstanceID }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            live.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Deactivating here neither stops coroutines nor holds back Awake, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour) Engine.starting.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// Independent of rotation here; in Unity forward follows the rotation.
        /// </summary>
        public Vector3 forward = Vector3.forward;
        public Vector3 localScale = Vector3.one;
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine to its first yield; the frames that Time.Play plays resume it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        internal double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // `yield return null` resumes on the next frame, WaitForSeconds once that much game time has passed.
        internal void Step()
        {
            if (!routine.MoveNext()) Engine.coroutines.Remove(this);
            else resumeAt = Time.now + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        private const double FrameSeconds = 0.02;
        private static long frames;
        internal static double now => frames * FrameSeconds;
        public static float time => (float)now;

        // The host's part: plays frames for this span of game time. Each frame calls Start on the behaviours added
        // since the last one, then resumes each coroutine whose wait is over.
        public static void Play(float seconds)
        {
            for (long end = frames + (long)Math.Ceiling(seconds / FrameSeconds - 1e-6); frames < end;)
            {
                frames++;
                foreach (Component component in Engine.starting.ToArray())
                {
                    Engine.starting.Remove(component);
                    if (component != null) Engine.Send(component, "Start");
                }
                foreach (Coroutine coroutine in Engine.coroutines.ToArray())
                    if (coroutine.resumeAt <= now && Engine.coroutines.Contains(coroutine)) coroutine.Step();
            }
        }
    }

    internal static class Engine
    {
        internal static readonly List<Component> starting = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Unity calls the messages Awake, Start and OnDestroy by name, private ones too (so Harmony's patches apply).
        internal static void Send(Component component, string message) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Fires at once and unloads nothing here; Unity loads on the next frame and replaces the
        /// old scene.
        /// </summary>
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
