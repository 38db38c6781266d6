/*
 * Draws a pooled projectile for arrows, stones and explosives that moves in a straight line at
 * arrowSpeed, with a parabolic height added and a size scaled to camera zoom. On landing,
 * explosives spawn an explosion, and other types call MeleeWham on any spawned bug at the target
 * tile. The object then goes back to its pool. Update does nothing while game speed is zero.
 */
using UnityEngine;

namespace Brinetor
{
public class Arrow : MonoBehaviour, IPoolable {
	public Mats.Type type;
	float flyTime;
	Point target;
	float elapsed;
	public MeshRenderer meshRenderer;
	public ObjectPool objectPool { get; set; }
	public void OnRequest () {
	}
	public void OnReturn () {
	}
	Vector3 dir;
	Vector3 pos;
	Vector3 lastPos;
	public static float arrowSpeed = 7;
	static float zoomScale = 0.015f;
	float flyitimeSquared;
	public void FireArrow(Vector3 from, Vector3 to, Mats.Type type, bool playSound, Sound.SoundType sound) {
		this.type = type;
		transform.position = from;
		pos = from;
		// Flight time is distance divided by speed, so 14 units at speed 7 take 2 seconds.
		flyTime = Vector3.Magnitude (to - from) / arrowSpeed;
		flyitimeSquared = flyTime * flyTime;
		dir = ((to - from).normalized) * arrowSpeed;
		elapsed = 0f;
		// Aims above the target by flyTime, so the model starts tilted upward.
		transform.LookAt (new Vector3 (to.x, to.y + flyTime, to.z));
	 // Size grows with zoom: level 0 gives 0.015 and level 9 gives 0.15. Explosives and stone
	 // double that on every axis, while other types keep a fixed depth of 0.15.
	 float scale = (Ground.instance.groundCam.zoomLevel + 1) * zoomScale;
		target = Grid.Vec3ToPoint (to);
		if (type == Mats.Type.explosives) {
			transform.localScale = new Vector3 (scale * 2, scale * 2, scale * 2);
		} else if (type == Mats.Type.stone) {
			transform.localScale = new Vector3 (scale *2 , scale * 2, scale * 2);
		}else {
			transform.localScale = new Vector3 (scale, scale, 0.15f);
		}
		meshRenderer.material.color = MatManager.instance.blueprints [ (int) type].projectileColor;

		if (playSound) {
			Sound.instance.PlaySoundEffect (sound, from);
		}
	}
		int skipFrames;	
		void Update() {
			if ((int)SimManager.instance.gameSpeed == 0) {
				return;
			}
			// Quiver arrows turn every fourth frame toward the position they held four frames
			// earlier.
			if (type == Mats.Type.quiver) {
				skipFrames++;
				if (skipFrames > 3) {
					transform.LookAt (lastPos, Vector3.up);
					skipFrames = 0;

				}
			}
			elapsed += SimManager.DeltaTime;
			pos +=  dir * SimManager.DeltaTime;
			// Height is flyTime² − (flyTime − 2·elapsed)², which is zero at launch and landing and
			// peaks at flyTime² halfway. With flyTime 2 the peak is 4, at elapsed 1.
			float f = Mathf.Abs(flyTime - elapsed * 2);
			transform.position = pos + new Vector3(0, (flyitimeSquared - f * f), 0);
			if (type == Mats.Type.quiver) {
				if (skipFrames == 0) {
					lastPos = new Vector3 (transform.position.x, transform.position.y, transform.position.z);
				}
			}
			if (elapsed >= flyTime) {
				if (type == Mats.Type.explosives) {
					SFXManager.instance.explosions.Request (Ground.instance.explosionMaster, transform.position + new Vector3(0, 0.3f, 0));
				} else {
					BugObject bugObject;
					if (Ground.instance.enemySpawner.spawned.TryGetValue (target, out bugObject)) {
						bugObject.MeleeWham (transform.position, dir);
					}
				}
				objectPool.Return (gameObject);
			}
		}
}
}
