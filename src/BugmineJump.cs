/*
 * Plays a pooled bug-mine jump that flies forward from its start toward a target while tumbling.
 * Once it has covered the straight-line distance, it spawns an explosion slightly above the target
 * and returns to the pool. Movement pauses while game speed is zero.
 */
using UnityEngine;

namespace Brinetor
{
public class BugmineJump : MonoBehaviour, IPoolable {

	public ObjectPool objectPool { get; set; }
	public void OnRequest () {
	}
	public void OnReturn () {
	}
	float flyTime;
	Vector3 target;
	public void Jump (Vector3 from, Vector3 to) {
		transform.position = from;
		target = to;
		// flyTime holds remaining distance, not seconds; Update subtracts speed × DeltaTime from
		// it.
		flyTime = Vector3.Magnitude (to - from);
		// Tilts the aim upward by half the distance above the target.
		transform.LookAt (new Vector3 (to.x, to.y + flyTime * 0.5f, to.z));
	}
	public static float speed = 7;
	void Update() {
		if ((int)SimManager.instance.gameSpeed == 0) {
			return;
		}
		float dd = speed * SimManager.DeltaTime;
		transform.Translate(new Vector3(0, 0, dd), Space.Self);
		transform.Rotate (rot * SimManager.DeltaTime, Space.Self);
		flyTime -= dd;
		if (flyTime < 0) {
			SFXManager.instance.explosions.Request (Ground.instance.explosionMaster, target + offset);
			objectPool.Return (gameObject);
		}
	}
	static Vector3 offset = new Vector3(0, 0.2f, 0);
	static Vector3 rot = new Vector3 (60, 0, 0);


}
}
