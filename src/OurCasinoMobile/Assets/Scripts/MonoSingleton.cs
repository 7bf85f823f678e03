/*
 * Lazy singleton base for MonoBehaviours. Instance returns the cached object if there is one,
 * otherwise finds one in the scene, otherwise creates a new GameObject carrying T. The first Awake
 * claims the slot and keeps its object across scene loads.
 */
using UnityEngine;

public abstract class MonoSingleton<T>: MonoBehaviour
  where T: MonoSingleton<T>
{
  public static T Instance
  {
    get
    { 
      // ReferenceEquals bypasses Unity's null overload, so a destroyed cached object is still
      // returned.
      if (object.ReferenceEquals(m_Instance, null))
      {
        m_Instance = FindObjectOfType (typeof(T)) as T;
        if (m_Instance == null)
        {
          m_Instance = new GameObject (typeof(T).ToString (), typeof(T)).GetComponent<T>();
          if (m_Instance == null)
          {
            FC.Debug.LogError ("MonoSingleton: Problem during the creation of " + typeof(T).ToString ());
          }
        }
      }
        
      return m_Instance;
    }
  }

  protected virtual void Awake ()
  {
    if (m_Instance == null)
    {
      m_Instance = this as T;

      // Make an instance persistent
      DontDestroyOnLoad (gameObject);
    }
  }

  protected virtual void OnApplicationQuit ()
  {
    m_Instance = null;
  }

  private static T m_Instance;
}
