using UnityEngine;

public class CubeArea : MonoBehaviour
{
    [Tooltip("The cubes in the area, the first is the one to reach")]
    public GameObject[] cubes;

    private Vector3[] cubeStartPositions;
    private Quaternion[] cubeStartRotations;

    // Start is called before the first frame update
    void Start()
    {
        // Start must run before ResetCubes, or these arrays are null; a cube put in the array
        // after Start has no recorded place and ResetCubes goes out of range.
        cubeStartPositions = new Vector3[cubes.Length];
        cubeStartRotations = new Quaternion[cubes.Length];
        for (int i = 0; i < cubes.Length; i++)
        {
            cubeStartPositions[i] = cubes[i].transform.position;
            cubeStartRotations[i] = cubes[i].transform.rotation;
        }
    }

    // Puts every cube back where it started, at the beginning of each episode
    public void ResetCubes()
    {
        for (int i = 0; i < cubes.Length; i++)
        {
            cubes[i].transform.position = cubeStartPositions[i];
            cubes[i].transform.rotation = cubeStartRotations[i];
        }
    }
}
