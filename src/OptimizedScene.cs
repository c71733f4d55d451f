using UnityEngine;

public class OptimizedScene : MonoBehaviour {

    /// <summary>
    /// Holds prefabs in the scene for reference; nothing here reads them.
    /// </summary>
    public GameObject[] spawnablePrefabs;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
