/*
 * Moves a pooled bullet or tank shell forward along its own facing by a fixed distance each frame,
 * stretching its length, until a timer derived from distance runs out. A bullet then calls
 * MeleeWham on any spawned bug at the target tile, and a shell calls Kaboom at the destination.
 * FireBullet and FireShell share Fire for setup and set isBullet after it.
 */
using UnityEngine;

namespace Brinetor
{
public class Bullet : MonoBehaviour, IPoolable {

	public ObjectPool objectPool { get; set; }
	public void OnRequest () {
	}
	public void OnReturn () {
	}
	float flyTime;
	static float zoomScale = 2;
	static float speed = 1;
	float w;
	float elongate;
	static Vector3 offset = new Vector3(0, 0.2f, 0);
	bool isBullet;
	public void FireBullet(Vector3 from, Vector3 to, Point target, bool playSound, Sound.SoundType sound) {
		Fire (from, to, target);
		if (playSound) {
			Sound.instance.PlaySoundEffect (sound, from);
		}
		isBullet = true;
	}
	public void FireShell(Vector3 from, Vector3 to, Point target) {
		Fire (from, to, target);
		Sound.instance.PlaySoundEffect (Sound.SoundType.tankFire, from);
		isBullet = false;
	}
	Point target;
	Vector3 toV;
	void Fire(Vector3 from, Vector3 to, Point target) {
		transform.position = from;
		toV = to;
		// Lifetime is distance × 0.33 in simulation time, so 10 units give 3.3. Update moves by a
		// fixed speed per frame, not per second.
		flyTime = Vector3.Magnitude (toV - from) * 0.33f;
		transform.LookAt (toV);
		 w = (Ground.instance.groundCam.zoomLevel + 1) * zoomScale;
		 elongate = 0.25f;
		// Starts with zero depth. Update lengthens it by 50 per second until it is no longer below
		// twice the width.
		transform.localScale = new Vector3 (w, w, 0);
		this.target = target;
	}
	void Update() {
		if ((int)SimManager.instance.gameSpeed == 0) {
			return;
		}
		flyTime -= SimManager.DeltaTime;
		if (elongate < w * 2) {
			elongate += SimManager.DeltaTime * 50;
		}
		transform.localScale = new Vector3 (w, w, elongate);
		transform.Translate(0, 0, speed, Space.Self);
		if (flyTime < 0) {
			if (isBullet) {
				BugObject bugObject;
				if (Ground.instance.enemySpawner.spawned.TryGetValue (target, out bugObject)) {
					bugObject.MeleeWham (toV + offset, transform.forward);
				}
			} else {
				SFXManager.instance.Kaboom (toV);
			}
			objectPool.Return (gameObject);
		}
	}
}
}
