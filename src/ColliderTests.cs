/*
 * Debug aid that, on every physics step, logs how many colliders overlap a 0.5-radius circle at
 * this object and marks each hit point with a red cross.
 */
using UnityEngine;

public class ColliderTests : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		// A zero direction and zero distance make the cast act as an overlap test, and the mask
		// includes every layer except "Avatar".
		RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, 0.5f, Vector2.zero, 0, ~ (1 << LayerMask.NameToLayer("Avatar")) );
		print("hits length: " + hits.Length);
		foreach(RaycastHit2D c in hits) {
			drawPlusAtPoint(c.point, Color.red);
		}
	}
	
	void _OnCollisionEnter2D(Collision2D coll) {
		foreach (ContactPoint2D c in coll.contacts) {
		drawPlusAtPoint(new Vector3(c.point.x, c.point.y, 0), Color.yellow);
		}
	}
	
	void _OnCollisionStay2D(Collision2D coll) {
		foreach (ContactPoint2D c in coll.contacts) {
		drawPlusAtPoint(new Vector3(c.point.x, c.point.y, 0), Color.magenta);
		}
	}
	
	void _OnTriggerEnter2D( Collider2D collider) {
	
	}
	void drawPlusAtPoint(Vector3 point, Color col) {
		// Each cross is one unit across and stays visible for 100 seconds.
		Debug.DrawLine(point + new Vector3(-0.5f, 0, 0), point + new Vector3(0.5f, 0, 0), col, 100);
		Debug.DrawLine(point + new Vector3(0, -0.5f, 0), point + new Vector3(0, 0.5f, 0), col, 100);
	}
}
