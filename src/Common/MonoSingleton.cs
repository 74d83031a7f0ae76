/*
 * Base class that keeps one static instance of T per closed generic type, reachable through
 * Instance. Instance finds an existing object in the scene or, in play mode, creates a new
 * GameObject holding T and marks it DontDestroyOnLoad; Awake lets a newly awakened copy either
 * replace the stored instance or, when NeverReplace is true, destroy itself. Destroying the stored
 * instance sets a flag that makes Instance return null, and NewInstance clears that flag while
 * swapping in a fresh component on the same GameObject.
 */
using UnityEngine;

using System.Threading.Tasks;
using System;

namespace EVLETEC.Wonderland
{
    public abstract class MonoSingleton< T > : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        protected virtual bool NeverReplace => false;

        private static object _lock = new object();
        public static T Instance
        {
            get
            {
                // Once set by OnDestroy of the stored instance, this flag blocks every later
                // lookup and creation, so calls made during teardown get null instead of spawning
                // a new object.
                if (_applicationIsQuitting) {
                    Debug.LogWarning("[Singleton] Instance '"+ typeof(T) +
                        "' already destroyed on application quit." +
                        " Won't create again - returning null.");
                    return null;
                }

                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = (T) FindObjectOfType(typeof(T));

                        // When more than one object of T exists, the error is logged and the one
                        // FindObjectOfType returned is kept, without creating anything.
                        if (FindObjectsOfType(typeof(T)).Length > 1)
                        {
                            Debug.LogError("[Singleton] Something went really wrong " +
                                "- there should never be more than 1 singleton !" +
                                " Reopening the scene might fix it.")
                            ;
                            return _instance;
                        }

                        if (_instance == null)
                        {
                            // Outside play mode nothing is created and null is returned after the
                            // error.
                            if ( !Application.isPlaying )
                            {
                                Debug.LogError( $"[Singleton] {typeof(T)} instance but Application not playing" );
                            }
                            else
                            {
                                var go = new GameObject("[Singleton] " + typeof(T).ToString(), typeof(T) );
                                _instance = go.GetComponent<T>();

                                DontDestroyOnLoad(go);
                            }
                        }
                    }

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Instance is null until first Instance get call
        /// </summary>
        public static object TryInstance => _instance;

        /// <summary>
        /// Wait till Instance is valid
        /// </summary>
        public static async Task< object >  WaitInstance()
        {
            // Unlike Instance, this never creates the singleton; it only completes once something
            // else has set _instance.
            await new WaitUntil( () => _instance != null );

            return _instance;
        }

        /// <summary>
        /// To be used only if your singleton can re-create itself after destruction
        /// </summary>
        public static T NewInstance()
        {
            if ( _instance )
            {
                var gameObject = _instance.gameObject;

                // Delete the current instance
                _instance.SafeDestroy(false);
                // Clearing the flag re-enables Instance, which returns null once the OnDestroy of
                // a stored instance has set it.
                _applicationIsQuitting = false;

                // Create a new instance
                _instance = gameObject.AddComponent<T>();
            }

            return Instance;
        }

        protected virtual void Awake()
        {
            // With NeverReplace, an already stored instance wins and the newcomer's whole
            // GameObject is discarded.
            if ( NeverReplace && Instantiated )
            {
                gameObject.SafeDestroy(false);
                return;
            }
            if ( _instance )
            {
                _instance.gameObject.SafeDestroy(false);
                _instance = this as T;
            }

            // Using Instance here forces the creation of the singleton even if 'this'
            // is not active and it's the first use of the singleton
            gameObject.name = "[Singleton] " + Instance.GetType().ToString();
            DontDestroyOnLoad(gameObject);
        }

        public static bool Instantiated => _instance != null;

        private static bool _applicationIsQuitting = false;

        protected virtual void OnDestroy () {
            if (this == _instance) {
                _applicationIsQuitting = true;
            }
        }
    }
}
