/*
 * Provides on-screen debug buttons for judging rendering load: one toggles scene fog, starting
 * from the fog setting read in Start, and one spawns 100 buildings.
 */
using UnityEngine;

public class PerformanceTester : MonoBehaviour
{

    private bool bUseFog;
    public GameObject[] buildingPrefabs;
    // Use this for initialization
    void Start()
    {
        bUseFog = RenderSettings.fog;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void AddBuildings( int num )
    {
        int buildingRadius = 0;
        int buildingRadiusOuter = 3000;
        for( int i = 0; i < num; i++ )
        {
            GameObject building = buildingPrefabs[Random.Range( 0, buildingPrefabs.Length )];
            // Each building is a random prefab at a random whole-number position with x and z from
            // 0 to 2999 and y 0, keeping the prefab's own rotation.
            Instantiate( building, new Vector3( Random.Range( buildingRadius, buildingRadiusOuter ), 0, Random.Range( buildingRadius, buildingRadiusOuter ) ), building.transform.rotation );
        }
    }

    public void OnGUI()
    {
        int yOffset = 500;
        if( GUI.Button( new Rect( 10, yOffset + 10, 200, 50 ), "Toggle Fog" ) )
        {
            bUseFog = !bUseFog;
            RenderSettings.fog = bUseFog;
        }

        if( GUI.Button( new Rect( 10, yOffset + 70, 200, 50 ), "Add 100 Buildings" ) )
        {
            AddBuildings( 100 );
        }
    }
}
