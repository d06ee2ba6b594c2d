using UnityEngine;

namespace SyneLio
{
    /// <summary>
    /// MonoBehaviour singleton: Instance is the component already in the scene, or a new object
    /// carrying it.
    /// </summary>
    public class ARSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                    if (typeof(ARSingleton_Des<T>).IsAssignableFrom(typeof(T)))
                    {
                        DontDestroyOnLoad(instance.gameObject);
                    }
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Singleton whose object survives scene loads.
    /// </summary>
    public class ARSingleton_Des<T> : ARSingleton<T> where T : MonoBehaviour
    {
    }

    /// <summary>
    /// Named only by a using alias in VPASBundleDataController.
    /// </summary>
    public static class ARTime
    {
    }
}
