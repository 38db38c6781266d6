/*
 * Publishes a singleton holding the effect and projectile pools. Start sets the instance, so calls
 * made before it runs find the instance unset. FireProjectile picks a projectile by ammunition
 * type: quiver, explosives and stone use the arrow pool and Arrow, ammoBox uses the bullet pool
 * and Bullet, and any other type fires nothing.
 */
using UnityEngine;

namespace Brinetor
{
//Sfx: Special effects
public class SFXManager : MonoBehaviour
{
	public static float smokeFadeLimit = 5;
	public static string rateString = "rate";
	public static SFXManager instance;
	public ObjectPool smokes;
	public ObjectPool arrows;
	public ObjectPool bullets;
	public ObjectPool explosions;
	public ObjectPool bugmineJumps;
	public ObjectPool nukeBooms;
	public ObjectPool promotes;
	public ObjectPool muzzleFlashes;
	void Start()
	{
		instance = this;
	}
	public void Kaboom(Vector3 vec) {
		// Spawns the explosion 0.3 above the given point.
		explosions.Request (Ground.instance.explosionMaster, new Vector3 (vec.x, vec.y + 0.3f, vec.z));
	}
	public void FireProjectile(Vector3 from, Vector3 to, Point target, Mats.Type type, bool playSound, Sound.SoundType sound) {
		if (type == Mats.Type.quiver) {
			Arrow arrow = arrows.Request (Ground.instance.arrowMaster).GetComponent<Arrow> ();
			arrow.FireArrow (from, to, type, playSound, sound);
		}
		if (type == Mats.Type.ammoBox) {
			Bullet bullet = bullets.Request (Ground.instance.bulletMaster).GetComponent<Bullet> ();
			bullet.FireBullet (from, to, target, playSound, sound);
		}
		if (type == Mats.Type.explosives) {
			Arrow arrow = arrows.Request (Ground.instance.arrowMaster).GetComponent<Arrow> ();
			arrow.FireArrow (from, to, type, playSound, sound);
		}
		if (type == Mats.Type.stone) {
			Arrow arrow = arrows.Request (Ground.instance.arrowMaster).GetComponent<Arrow> ();
			arrow.FireArrow (from, to, type, playSound, sound);
		}
	}
}
}
