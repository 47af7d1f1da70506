// Stand-in for the Unity engine's scene objects (Object, GameObject, Component, Transform, MonoBehaviour): plain, no scene.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        public GameObject()
        {
        }

        public GameObject(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// There is no scene, so no object is ever found.
        /// </summary>
        public static GameObject Find(string name)
        {
            return null;
        }

        /// <summary>
        /// A plain object holds no components.
        /// </summary>
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
        }
    }

    public class Component : Object
    {
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
        }
    }

    public class Transform : Component
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// There is no frame loop, so the routine is not run.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return new Coroutine();
        }
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }
}
