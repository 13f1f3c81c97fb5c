using UnityEngine;

/// <summary>
/// Moves flow_target each physics step so a child SpringJoint2D pulls the camera toward the
/// player's height; the camera's x is never set here, only the target's x comes from delta.
/// </summary>
public class CameraControllerResort : MonoBehaviour {
    public GameObject flow_target;
    private SpringJoint2D spring;
    private Transform vehicleTransform;
    private Vector3 delta;


    void Awake() {
        GameObject vehicle = GameObject.Find("Player");
        vehicleTransform = vehicle.transform;

        //delta is the distance that vehicle should be away from the z line that goes vertically through the center of the screen (bottom of the screen, actually)
        delta = transform.position - vehicleTransform.position - new Vector3(0f, 0.005f, 0f);
        // The target starts 0.005 above the camera, matching the 0.005 taken out of delta, so the
        // spring begins at rest.
        flow_target.transform.position = transform.position + new Vector3(0f, 0.005f,0f);

        spring = this.gameObject.GetComponentInChildren<SpringJoint2D>();
        spring.connectedBody = flow_target.GetComponent<Rigidbody2D>();
        // Zero rest length makes the spring pull the camera all the way onto the target.
        spring.distance = 0f;
    }
    

	void FixedUpdate () {
        // X is forced to 0 before adding delta, so only the player's y and z are tracked.
        flow_target.transform.position = new Vector3(0, vehicleTransform.position.y, vehicleTransform.position.z) + delta;
	}
}
