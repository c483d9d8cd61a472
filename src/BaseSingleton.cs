/*
 * Keeps one static Singleton per T, assigned in Awake; a later instance logs a warning and
 * overwrites it.
 */
using UnityEngine;

public abstract class BaseSingleton<T> : MonoBehaviour where T : Component
{
    public static T Singleton { get; private set; }
    
    protected virtual void Awake()
    {
        if (Singleton != null)
            Debug.LogWarning($"More that one instance of {typeof(T).Name} found.");
        
        Singleton = this as T;
    }   
}
