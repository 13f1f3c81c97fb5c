/*
 * Plots three falling-body simulations as debug rays so frame-rate-driven and fixed-step
 * integration can be compared. Update and FixedUpdate each decay an upward addition toward zero,
 * add it to a running height and subtract gravity. The results are drawn as long-lived vertical
 * rays at x equal to the level time, one series per row. The third series adds its values per
 * fixed step without time scaling, and its rays are multiplied by 0.02 when drawn.
 */
using UnityEngine;

public class GraphingScripts : MonoBehaviour {
	
	float yAdditionUpdate;
	float yAdditionFixedUpdate;
	float yAdditionFixedUpdate2;
	float startTime;
	float gravity;
	
	float updateRelativePos;
	float updatePos;
	float fixedUpdateRelativePos;
	float fixedUpdatePos;
	float fixedUpdateRelativePos2;
	float fixedUpdatePos2;
	
	void Start() {
		yAdditionUpdate = yAdditionFixedUpdate = 0.40467998f;
		yAdditionFixedUpdate2 = 20.234f;
		gravity = 10f;
		// Sampling starts one second after level load, so Update and FixedUpdate both return early
		// until then.
		startTime = Time.timeSinceLevelLoad + 1f;
	}
	
	void Update() {
		if(startTime > Time.timeSinceLevelLoad) return;

		// Scales the per-frame addition into fixed-step units, so a 0.04 s frame with a 0.02 s
		// fixed step adds twice the amount.
		float mult = Time.deltaTime / Time.fixedDeltaTime;
		// Lerp toward zero by deltaTime keeps (1 - deltaTime) of the value, so at 0.02 s each step
		// keeps 98 percent.
		yAdditionUpdate = Mathf.Lerp(yAdditionUpdate, 0f, Time.deltaTime);
		updateRelativePos += yAdditionUpdate * mult;
		updatePos += yAdditionUpdate * mult - gravity * Time.deltaTime;
		// Rows at y 0, 1 and 2 hold the Update series, and a 1000 s duration keeps the rays
		// visible as a trace.
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 0f, 0f), new Vector3(0f, yAdditionUpdate, 0f), Color.green, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 0f, 0f), new Vector3(0f, -gravity * Time.deltaTime, 0f), Color.yellow, 1000f);
		// Positions are divided by 30 so the accumulated heights fit beside the other rows.
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 1f, 0f), new Vector3(0f, updateRelativePos / 30f, 0f), Color.red, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 2f, 0f), new Vector3(0f, updatePos / 30f, 0f), Color.magenta, 1000f);
	}
	
	void FixedUpdate() {
		if(startTime > Time.timeSinceLevelLoad) return;

		yAdditionFixedUpdate = Mathf.Lerp(yAdditionFixedUpdate, 0f, Time.fixedDeltaTime);
		fixedUpdateRelativePos += yAdditionFixedUpdate;
		fixedUpdatePos += yAdditionFixedUpdate - gravity * Time.fixedDeltaTime;
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 3f, 0f), new Vector3(0f, yAdditionFixedUpdate, 0f), Color.green, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 3f, 0f), new Vector3(0f, -gravity * Time.fixedDeltaTime, 0f), Color.yellow, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 4f, 0f), new Vector3(0f, fixedUpdateRelativePos / 30f, 0f), Color.red, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 5f, 0f), new Vector3(0f, fixedUpdatePos / 30f, 0f), Color.magenta, 1000f);
		
		yAdditionFixedUpdate2 = Mathf.Lerp(yAdditionFixedUpdate2, 0f, Time.fixedDeltaTime);
		fixedUpdateRelativePos2 += yAdditionFixedUpdate2;
		// Subtracts the whole gravity value each step rather than gravity times the step length.
		fixedUpdatePos2 += yAdditionFixedUpdate2 - gravity;
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 6f, 0f), new Vector3(0f, yAdditionFixedUpdate2 * 0.02f, 0f), Color.green, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 6f, 0f), new Vector3(0f, -gravity * Time.fixedDeltaTime, 0f), Color.yellow, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 7f, 0f), new Vector3(0f, fixedUpdateRelativePos2 / 30f * 0.02f, 0f), Color.red, 1000f);
		Debug.DrawRay(new Vector3(Time.timeSinceLevelLoad, 8f, 0f), new Vector3(0f, fixedUpdatePos2 / 30f * 0.02f, 0f), Color.magenta, 1000f);
	}
}
