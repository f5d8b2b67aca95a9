/*
 * Lazily finds a shared instance for each MonoBehaviour subclass: the first Instance read searches
 * the loaded objects of that type, caches the single match and calls its InitializeInstance hook.
 */
using UnityEngine;

/// <summary>
/// Singleton class for the MonoBehaviour objects.
/// </summary>
public abstract class AMonoBehaviourSingleton<TSingletonType> : MonoBehaviour 
    where TSingletonType : AMonoBehaviourSingleton<TSingletonType> {

    protected AMonoBehaviourSingleton()
    { 
    }

    private static TSingletonType instance;

    public static TSingletonType Instance
    {
        get
        {
            // Zero or several matches log an error and leave the cache null, so the next read
            // searches again and null comes back.
            if (instance == null)
            {
                TSingletonType[] instanceInArray = FindObjectsOfType<TSingletonType>();
                if (instanceInArray.Length > 1)
                {
                    Debug.LogError("several singletons");

                }else if(instanceInArray.Length == 1)
                {
                    instance = instanceInArray[0];
                    instance.InitializeInstance();
                }
                else
                {
                    Debug.LogError("There is no singleton");
                }

            }

            return instance;
        }
    }

    protected virtual void InitializeInstance()
    { }
}
