// Stand-in for the Unity engine: game objects, components, behaviours and the frame loop, with
// only the members that this project calls. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class GameObject
    {
        readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// As in Unity, a behaviour added to an active object is woken and enabled at once; on an
        /// inactive one that waits for SetActive(true).
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                if (activeSelf)
                {
                    behaviour.Enable();
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>
        /// Looks on this object first, then depth first through its children.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
            {
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            foreach (var component in components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (value)
                    {
                        behaviour.Enable();
                    }
                    else
                    {
                        behaviour.Send("OnDisable");
                    }
                }
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }
    }

    public class MonoBehaviour : Component
    {
        bool awoken;
        internal bool started;

        internal void Enable()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        /// <summary>
        /// Calls a message method such as Update by name, private or not, when the script has one.
        /// </summary>
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }

        /// <summary>
        /// Runs the routine to its first yield now; the frame loop resumes it from there.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(routine);
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Engine.quit = true;
        }
    }

    /// <summary>
    /// The host's side of the stand-in: what Unity's player does between frames.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(IEnumerator routine, double resumeAt)> coroutines = new List<(IEnumerator, double)>();
        static double time;
        internal static bool quit;

        /// <summary>
        /// Forgets every object, action, control and routine, as loading a new scene does.
        /// </summary>
        public static void Reset()
        {
            behaviours.Clear();
            coroutines.Clear();
            InputAction.actions.Clear();
            Gamepad.controls.Clear();
            time = 0;
            quit = false;
        }

        /// <summary>
        /// Runs one frame: input, then each active behaviour's Start (once) and Update, then the
        /// routines whose wait is over. Returns false once Application.Quit() was called.
        /// </summary>
        public static bool RunFrame(float deltaTime)
        {
            if (quit)
            {
                return false;
            }
            time += deltaTime;
            foreach (var action in InputAction.actions.ToArray())
            {
                action.Update(time);
            }
            foreach (var behaviour in behaviours.ToArray())
            {
                if (behaviour.gameObject.activeSelf)
                {
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        behaviour.Send("Start");
                    }
                    behaviour.Send("Update");
                }
            }
            var waiting = coroutines.ToArray();
            coroutines.Clear();
            foreach (var (routine, resumeAt) in waiting)
            {
                if (resumeAt <= time)
                {
                    Resume(routine);
                }
                else
                {
                    coroutines.Add((routine, resumeAt));
                }
            }
            return !quit;
        }

        internal static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add((routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
            }
        }
    }
}
