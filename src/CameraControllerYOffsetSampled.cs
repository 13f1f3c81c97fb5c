/*
 * Sizes an orthographic camera from a width and an aspect ratio kept between portrait and tablet
 * values, attaches the gradient and the tutorial tap button to it, and then moves it only along y.
 * Awake takes the camera and vehicle y limits from the level markers, places the camera at its
 * lower limit and runs one LateUpdate. Each frame the camera follows the vehicle's vertical motion
 * through two curves, smoothing toward a follow point. In states after FF_TILL_CHECKPOINT it snaps
 * to the vehicle instead, and in Death it stops.
 */
using UnityEngine;

public class CameraControllerYOffsetSampled : MonoBehaviour {
	
	
	public float WORLD_WIDTH = 10.8f; // in world units
	
	private Transform vehicleTransform;
	private Transform cachedTransform;
    private AvatarController vehicleController;
	private Vector3 prevVehiclePosition;
	
	private float initialYDelta;
	private float idealVehicleYInCameraSpace;
	private float cameraFollowY;
	
	private float minCameraY;
	private float maxCameraY;
	
	private float minVehicleY;
	private float maxVehicleY;
	
	public GameObject vehicleGameObject;
	public float idealPlayerPosOnScreen = 0.3f;
	
	public AnimationCurve yOffsetToYMotionUpCurve;
	public AnimationCurve yOffsetToYMotionDownCurve;
	
	private float prevFrameDelta;
	// Use this for initialization
	void Awake () {
		
		cachedTransform = transform;
        Camera mainCam = cachedTransform.GetComponent<Camera>();
        
		//figure out how big the orthographic camera must be in order to obtain the desired WORLD_WIDTH
		var aspectRatio = Screen.width / (float) Screen.height;
		
		// interpolate between portrait and landscape mode settings at aspect ratio of iPhone 6 (750/1334)
		float landscapeModeInterpolator = Mathf.InverseLerp(0.5625f, 0.75f, aspectRatio);
		
		// interpolate between ideal player position on screen of iPhoneSE (0.3) or iPad (0.24f)
		float interpolatedIdealPlayerPosOnScreen = Mathf.Lerp(idealPlayerPosOnScreen, idealPlayerPosOnScreen * 0.8f, landscapeModeInterpolator);
		
		// interpolate between portrait screen 0.5625f (iPhoneSE) and tablet 0.6f (iPad)
		aspectRatio = Mathf.Lerp(0.5625f, 0.6f, landscapeModeInterpolator);
		
		// The real screen aspect has been replaced by one between 0.5625 and 0.6: aspect 0.75 or
		// wider gives 0.6, a view height of 18, a size of 9 and a player target at 0.24 of the
		// screen.
		var viewHeight = WORLD_WIDTH / aspectRatio;
		
		mainCam.orthographicSize = viewHeight / 2.0f;
		
		//get gradient
		Transform cameraGradient = null;
		if(cachedTransform.parent != null)
			cameraGradient = cachedTransform.parent.Find("CameraGradient");
			
			// The parent check has no braces, so this scene-wide search runs whenever no sibling
			// was found, including when the camera has no parent.
			if (cameraGradient == null) {
				GameObject cameraGradientObject = GameObject.Find("CameraGradient");
				if (cameraGradientObject) {
					cameraGradient = cameraGradientObject.transform;
				}
			}
		if (cameraGradient != null) {
			cameraGradient.parent = cachedTransform;
		}
		else {
			Debug.LogError ("Camera gradient missing!");
		}
		
		//get tutorial tap button
		Transform tutorialTapButton = null;
		GameObject tapButtonObject = GameObject.Find("Big Tap Button");
		if(tapButtonObject) {
			tutorialTapButton = tapButtonObject.transform;
		}
		
		if (tutorialTapButton != null) {
			tutorialTapButton.parent = cachedTransform;
		}
		else {
			Debug.LogWarning ("Tutorial Tap Button missing!");
		}
		
		// find vertical motion limits	
		GameObject levelBottomMarker = GameObject.Find("DragToLevelBottom");
		if (levelBottomMarker) {
			// minCameraY is the camera y that puts the bottom-center of the view at the marker's
			// height; without the marker, both it and minVehicleY stay 0.
			Vector3 bottomCenter = mainCam.ViewportToWorldPoint(new Vector3(0.5f, 0f, -cachedTransform.position.z));
			Vector3 delta = levelBottomMarker.transform.position - bottomCenter;
			minCameraY = cachedTransform.position.y + delta.y;
			minVehicleY = levelBottomMarker.transform.position.y + 0.36f;
		}
		
		GameObject levelTopMarker = GameObject.Find("DragToLevelTop");
		if (levelTopMarker) {
			Vector3 topCenter = mainCam.ViewportToWorldPoint(new Vector3(0.5f, 1f, -cachedTransform.position.z));
			Vector3 topScreenPos = topCenter - this.transform.position;
			
			// maxCameraY likewise puts the top of the view at the top marker, and both vehicle
			// limits sit 0.36 units inside the markers.
			maxCameraY = levelTopMarker.transform.position.y - topScreenPos.y;
			maxVehicleY = levelTopMarker.transform.position.y - 0.36f; // top water range
		}
		else {
			maxCameraY = 100000f;
			maxVehicleY = 100000f;
		}
		
		//get vehicle
		if (!vehicleGameObject) {
			vehicleGameObject = GameObject.Find("Player");
		}
        vehicleController = vehicleGameObject.GetComponent<AvatarController>();
		vehicleTransform = vehicleGameObject.transform;
		
		//calculate an offset
		prevVehiclePosition = vehicleTransform.position;
		
		cameraFollowY = vehicleTransform.position.y;
		// This is the ideal vehicle height as a camera-local y; it is negative when the target is
		// below the view's center, as it is with 0.3.
		idealVehicleYInCameraSpace = cachedTransform.InverseTransformPoint(mainCam.ViewportToWorldPoint(new Vector3(0.5f, interpolatedIdealPlayerPosOnScreen, -cachedTransform.position.z))).y;
		cachedTransform.position = new Vector3(cachedTransform.position.x, minCameraY, cachedTransform.position.z);
		initialYDelta = cachedTransform.position.y - vehicleTransform.position.y;
		// Running LateUpdate here places the camera before the first frame is drawn.
		LateUpdate();
	}
	
	void LateUpdate () {
			
		float delta = Time.deltaTime;
		
        if (vehicleController.publicCurrentState > AvatarStates.FF_TILL_CHECKPOINT)
        {
			cameraFollowY = vehicleTransform.position.y;	
			
			float cameraY = Mathf.Clamp(vehicleTransform.position.y, minCameraY, maxCameraY);
			cachedTransform.position = new Vector3(cachedTransform.position.x, cameraY, cachedTransform.position.z); 
			
			// Refreshing the offset lets normal following resume from wherever this mode left the
			// camera.
			initialYDelta = cachedTransform.position.y - vehicleTransform.position.y;
		}
        else if (vehicleController.publicCurrentState != AvatarStates.Death)
        {
			prevFrameDelta = (vehicleTransform.position.y - prevVehiclePosition.y);
			// yOffset is positive when the vehicle is above its ideal screen height and negative
			// when it is below.
			float yOffset = cachedTransform.InverseTransformPoint(vehicleTransform.position).y - idealVehicleYInCameraSpace;
			
			if (prevFrameDelta > 0) {
				float motionOffset = yOffsetToYMotionUpCurve.Evaluate(yOffset);
				// The follow point moves with the vehicle, scaled by the curve at the current
				// offset: a rise of 0.1 with a curve value of 1.5 moves it 0.15.
				cameraFollowY = Mathf.Clamp(cameraFollowY + prevFrameDelta * motionOffset, minVehicleY, maxVehicleY);
			}
			else if	(prevFrameDelta < 0) {
				float motionOffset = yOffsetToYMotionDownCurve.Evaluate(yOffset);
				cameraFollowY = Mathf.Clamp(cameraFollowY + prevFrameDelta * motionOffset, minVehicleY, maxVehicleY);
			}
			else {
				//in case vehicle doesnt move 100% at the speed of the camera
				cameraFollowY = Mathf.Clamp(cameraFollowY + delta * yOffset, minVehicleY, maxVehicleY);
			}
			
				// Each frame the camera closes 12 * deltaTime of the gap to its clamped target,
				// about a fifth at 60 frames per second.
				cachedTransform.position = new Vector3(cachedTransform.position.x, Mathf.Lerp(cachedTransform.position.y, Mathf.Clamp(cameraFollowY + initialYDelta, minCameraY, maxCameraY), 12f * delta ), transform.position.z);

		}
		
		// This is updated in every state, so the next frame's delta spans only one frame, even
		// after a snap or a death.
		prevVehiclePosition = vehicleTransform.position;
		
	}
}
