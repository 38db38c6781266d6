/*
 * Scrolls the light cookie by speed times simulation time, and subtracts the object's x and z
 * position from the cookie offset.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Brinetor
{
public class CloudScript : MonoBehaviour {
	public Light sun;
	public UniversalAdditionalLightData lightData;
	public Vector2 speed;
	Vector2 m;
	public static float sunAngle;
	void Update() {
		m += SimManager.DeltaTime * speed;
		Refresh();
	}
	public void Refresh() {
		print (sunAngle);
		lightData.lightCookieOffset = new Vector2(-transform.position.x, -transform.position.z) + m;
	}
}
}
