/*
 * Sizes an orthographic camera so its view is WORLD_WIDTH world units wide, attaches the scene's
 * CameraGradient object to it, and then moves it only along x. Each LateUpdate, followPlayer
 * chooses between two modes: goForward drifts forward at cameraXSpeed with a correction from the
 * vehicle's horizontal lead, and followPlayerPosition follows that lead the same way in both
 * directions. While the vehicle's state is Death the camera does not move.
 */
using UnityEngine;

public class CameraControllerSecretLevel : MonoBehaviour {
	
	public float xOffsetDelta = 10f;	
	public float WORLD_WIDTH = 10.8f; // in world units
	public float cameraXSpeed = 0.1f;
	
	private Transform vehicleTransform;
	private Transform thisTransform;
    private AvatarController vehicleController;
	private float initialVehicleXInCameraSpace;
	private float cameraFollowXPos;
	
	public GameObject vehicleGameObject;
	
	public AnimationCurve xOffsetToYMotionUpCurve;
	public AnimationCurve yOffsetToYMotionDownCurve;
	
	public bool followPlayer = false;
	// Use this for initialization
	void Awake () {
        Camera mainCam = transform.GetComponent<Camera>();
        
		//figure out how big the orthographic camera must be in order to obtain the desired WORLD_WIDTH
		var aspectRatio = Screen.width / (float) Screen.height;
		// The height follows from the fixed width: 1080x1920 gives aspect 0.5625, a view height of
		// 19.2 and an orthographic size of 9.6.
		var viewHeight = WORLD_WIDTH / aspectRatio;
		
		mainCam.orthographicSize = viewHeight / 2.0f;
		
		//get gradient
		thisTransform = this.transform;
		Transform cameraGradient = null;
		// A CameraGradient under the same parent is preferred, with a scene-wide search by name as
		// the fallback; the object found is re-parented so that it moves with the camera.
		if(this.transform.parent != null) {
			cameraGradient = this.transform.parent.Find("CameraGradient");
		}
		
		if (cameraGradient == null) {
			GameObject cameraGradientObject = GameObject.Find("CameraGradient");
			if (cameraGradientObject) {
				cameraGradient = cameraGradientObject.transform;
			}
		}
		if (cameraGradient != null) {
			cameraGradient.parent = this.transform;
		}
		else {
			Debug.LogError ("Camera gradient missing!");
		}
		
		//get vehicle
		if (!vehicleGameObject) {
			vehicleGameObject = GameObject.Find("Player");
		}
        vehicleController = vehicleGameObject.GetComponent<AvatarController>();
		vehicleTransform = vehicleGameObject.transform;
		
		initialVehicleXInCameraSpace = 0;
		cameraFollowXPos = 0;
	}

    void LateUpdate()
    {
        if (!followPlayer)
            goForward();
        else
            followPlayerPosition();
    }

    void goForward()
    {
        // The fixed step, scaled by the time scale, is used even in LateUpdate, so speed follows
        // the physics step, not the frame time, and the camera stops in Pause.
        float delta = Time.fixedDeltaTime * Time.timeScale;

        if (vehicleController.publicCurrentState != AvatarStates.Death) {
            float xIncrement = cameraXSpeed * delta;
            float xDif = thisTransform.InverseTransformPoint(vehicleTransform.position).x - initialVehicleXInCameraSpace;
            float xOffsetToYMotion = xOffsetToYMotionUpCurve.Evaluate(xDif / xOffsetDelta);
            // Lerp from a to a+b with factor t returns a+b*t, so each call moves the camera by
            // (xIncrement + curve value) * delta * 23; delta 0.02 gives 46% of that step, and t is
            // clamped to 1 above about 0.043.
            cameraFollowXPos = Mathf.Lerp(cameraFollowXPos, cameraFollowXPos + xIncrement + xOffsetToYMotion, delta * 23);
            thisTransform.position = new Vector3(cameraFollowXPos, thisTransform.position.y, thisTransform.position.z);
        }
    }

    void followPlayerPosition()
    {
        float delta = Time.fixedDeltaTime * Time.timeScale;

        if (vehicleController.publicCurrentState != AvatarStates.Death)
        {
            float xIncrement = cameraXSpeed * delta;
            float xDif = (thisTransform.InverseTransformPoint(vehicleTransform.position).x - initialVehicleXInCameraSpace)/xOffsetDelta;
            // The curve is read at the absolute lead and the sign is restored, so left and right
            // leads mirror each other; the lerp factor also scales with the lead, so the camera
            // holds still while the vehicle is at its x.
            float xOffsetToYMotion = xOffsetToYMotionUpCurve.Evaluate(Mathf.Abs(xDif)) * Mathf.Sign(xDif);
            cameraFollowXPos = Mathf.Lerp(cameraFollowXPos, cameraFollowXPos + xIncrement + xOffsetToYMotion, delta * 23 * Mathf.Abs(xDif));
            thisTransform.position = new Vector3(cameraFollowXPos, thisTransform.position.y, thisTransform.position.z);
        }
    }
}
