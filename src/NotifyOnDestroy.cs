/*
 * Logs a warning naming this object and its parent, or an empty name if there is none, when the
 * object is destroyed.
 */
using UnityEngine;

public class NotifyOnDestroy : MonoBehaviour 
{
    void OnDestroy()
    {
        string parentInfo = string.Empty;
        if (transform.parent != null)
            parentInfo = transform.parent.gameObject.name;

        Debug.LogWarning("Object destroyed: " + name + " parent: " + parentInfo);
    }
}
