// Stand-in for the Unity engine and its UI module (UnityEngine, UnityEngine.UI, UnityEngine.Events):
// only the members that the mod and the game stand-in call. It holds values only; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Takes a GameObject and all its children out of the scene.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                Remove(gameObject);
            }
        }

        private static void Remove(GameObject gameObject)
        {
            GameObject.scene.Remove(gameObject);
            gameObject.transform.children.ForEach(child => Remove(child.gameObject));
        }

        /// <summary>
        /// The components of type T on the active objects of the scene, parents before children.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            void Walk(Transform transform)
            {
                if (transform.gameObject.activeSelf)
                {
                    found.AddRange(transform.gameObject.components.OfType<T>());
                    transform.children.ForEach(Walk);
                }
            }
            GameObject.scene.Where(o => o.transform.parent == null).ToList().ForEach(o => Walk(o.transform));
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Every object here gets a RectTransform, so the listed component types add nothing.
        /// </summary>
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent?.gameObject.activeInHierarchy ?? true);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => scene.Find(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public class Canvas : Component
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color { get; set; }
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Button : Component
    {
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : Events.UnityEvent
        {
        }
    }

    public class GraphicRaycaster : Component
    {
    }
}
