/*
 * Every changeTime seconds of Time.deltaTime, sets the light to a random grey between min and max.
 */
using UnityEngine;

namespace Brinetor
{
public class FlickerLight : MonoBehaviour {
	public Light light;
	float timer;
	public float min = 0.04f;
	public float max = 0.05f;
	public float changeTime = 0.1f;
	void Update() {
		timer += Time.deltaTime;
		if (timer > changeTime) {
			timer = 0;
			float col = Random.Range (min, max);
			light.color = new Color (col, col, col, 1);
		}
	}
}
}
