using UnityEngine;

/// <summary>
/// This class does experiments to test rendering performance in Unity.
/// 
/// Use its on-screen buttons to toggle fog and add buildings,
/// then check performance numbers.
/// </summary>

public class PerformanceTester : MonoBehaviour {

    bool bUseFog;

    public GameObject[] buildingPrefabs;
	// Use this for initialization
	void Start () {
        // Starts from the scene's fog setting so the first toggle flips the real state.
        bUseFog = RenderSettings.fog;
	}
	
	// Update is called once per frame
	void Update () {
	}

    private void AddBuildings(int num)
    {
        int min = 0;
        // Buildings are scattered over a 3000 by 3000 square at ground level, at integer
        // coordinates.
        int max = 3000;
        for (int i = 0; i < num; i++)
        {
            // Generate some random offset:
            GameObject prefab = buildingPrefabs[Random.Range(0, buildingPrefabs.Length)];
            GameObject go = GameObject.Instantiate(prefab, new Vector3(Random.Range(min, max), 0, Random.Range(min, max)),
                                                   prefab.transform.rotation) as GameObject;       
        }
    }

    public void OnGUI()
    {
        // The buttons are placed 500 pixels down to stay clear of the top of the screen.
        int startY = 500;
        if (GUI.Button(new Rect(10, startY + 10, 200, 50), "Toggle Fog"))
        {
            bUseFog = !bUseFog;
            RenderSettings.fog = bUseFog;
        }
        if (GUI.Button(new Rect(10, startY + 70, 200, 50), "Add 100 Buildings"))
            AddBuildings(100);
    }
}
