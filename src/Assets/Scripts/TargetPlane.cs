using UnityEngine;

public class TargetPlane : MonoBehaviour
{
    public Vector3 centerPosition;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// Copied every physics step so readers see the current position.
    /// </summary>
    private void FixedUpdate()
    {
        centerPosition = transform.position;
    }
}
