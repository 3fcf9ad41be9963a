using UnityEngine;

public class mousePos : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Logs the pointer's world position each physics step, projected at depth 10 from the main
    /// camera.
    /// </summary>
    void FixedUpdate()
    {
        Vector3 temp = Input.mousePosition;
        temp = new Vector3(temp.x, temp.y, 10);
        Debug.Log(Camera.main.ScreenToWorldPoint(temp));
    }
}
