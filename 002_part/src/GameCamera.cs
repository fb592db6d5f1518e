using UnityEngine;

/// <summary>
/// Places the camera at z = -30 when the scene starts.
/// </summary>
public class GameCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {
		transform.position = new Vector3(transform.position.x, transform.position.y, -30);
	}
}
