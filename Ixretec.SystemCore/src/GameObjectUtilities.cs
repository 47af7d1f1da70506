/*
 * Helpers for Unity objects: a first-component lookup that fills a borrowed list instead of
 * allocating, an action run after a delay through a coroutine, and finding a scene object by name
 * or creating it. The methods share no state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Ixretec.SystemCore
{
    public static class GameObjectUtilities
    {
		public static T GetComponentFast<T>(this GameObject parent) where T : UnityEngine.Component
		{
			// The list comes from CollectionCache and goes back when the using block ends.
			// GetComponents fills it, and the element at index 0 is returned, or null when there
			// is none.
			using (var scope = CollectionCache.GetListScoped<T>())
			{
				parent.GetComponents(scope.Value);
				return scope.Value.GetOrDefault(0, default);
			}
		}

		public static T GetComponentFast<T>(this UnityEngine.Component parent) where T : UnityEngine.Component
		{
			using (var scope = CollectionCache.GetListScoped<T>())
			{
				parent.GetComponents(scope.Value);
				return scope.Value.GetOrDefault(0, default);
			}
		}


        public static void PerformDelayedAction(this MonoBehaviour @this, System.Action action, float delayInSeconds)
        {
            // The coroutine belongs to @this, so destroying that behaviour or deactivating its
            // object stops it, and the action then never runs.
            @this.StartCoroutine(PerformDelayedActionCR(action, delayInSeconds));
        }

        private static System.Collections.Generic.IEnumerator<UnityEngine.WaitForSeconds> PerformDelayedActionCR(System.Action action, float delayInSeconds) {
            yield return new WaitForSeconds(delayInSeconds);
            action.Invoke();
        }



        /// <summary>
        /// Returns true when an object with that name was found. It returns false when a new one
        /// was created. DontDestroyOnLoad is applied only to a created object.
        /// </summary>
        public static bool FindOrCreateGameObject(string name, out GameObject obj, bool setDontDestroyOnCreate = false )
        {
            obj = GameObject.Find(name);
            if(obj != null) 
                return true;

            obj = new GameObject(name);
            if(setDontDestroyOnCreate)
                Object.DontDestroyOnLoad(obj);

            return false;
        }
    }
}
