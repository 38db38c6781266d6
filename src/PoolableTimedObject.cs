/*
 * Short-lived pooled effect. Each request restarts a countdown, may play a sound, and shows an
 * optional child that is hidden after turnOffTimer seconds. When the countdown passes zero, the
 * object returns itself to its pool.
 */
using UnityEngine;

namespace Brinetor
{
	public class PoolableTimedObject : MonoBehaviour, IPoolable
	{
		public Sound.SoundType soundType;
		public GameObject turnOff;
		public float turnOffTimer;
		public float timer;

		float timeLeft;

		public ObjectPool objectPool { get; set; }

		public void OnRequest()
		{
			timeLeft = timer;
			enabled = true;
			if (soundType != Sound.SoundType.none)
				Sound.instance.PlaySoundEffect(soundType, transform.position);

			if (turnOff != null)
			{
				turnOff.SetActive(true);
			}
		}

		public void OnReturn()
		{
			timeLeft = timer;
			// Disabling stops Update while the object sits in the pool.
			enabled = false;
		}

		void Update()
		{
			timeLeft -= Time.deltaTime;
			if (turnOff != null)
			{
				if ((turnOff.activeSelf) && (timeLeft < (timer - turnOffTimer)))
					turnOff.SetActive(false);
			}

			if (timeLeft < 0)
				objectPool.Return(this.gameObject);
		}
	}
}
