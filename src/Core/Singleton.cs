/*
 * Lazily adds one shared T component to a GameObject named Core, creating that object and keeping
 * it across scene loads when none exists. Instance never searches for an existing T; whenever the
 * cached field is null it adds a new component.
 */
using UnityEngine;

namespace Core
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public void Init()
        {
        }

        public static T Instance
        {
            get
            {
                if (null == instance)
                {
                    GameObject core = GameObject.Find("Core");
                    if (null == core)
                    {
                        // create a new game object
                        core = new GameObject();
                        core.name = "Core";

                        // don't let the object be destroyed when reloading the scene
                        DontDestroyOnLoad(core);
                    }

                    instance = core.AddComponent<T>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Clears the cache and destroys only this component; when no Core object is found it does
        /// nothing.
        /// </summary>
        public void Release()
        {
            Debug.Log("Referral:Singleton:Release");
            GameObject core = GameObject.Find("Core");
            if (null != core)
            {
                instance = null;
                Destroy(this);
            }
        }
    }
}
