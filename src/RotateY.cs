using UnityEngine;

public class RotateY : MonoBehaviour {

    public float speed = -100f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Rotation is scaled by frame time, so speed is in degrees per second; the negative
        // default turns clockwise seen from above.
        transform.Rotate(new Vector3(0, Time.deltaTime * speed, 0));
    }
}
