/*
 * Gives newly emitted particles a random color on each frame and switches the object off three
 * seconds after each enable, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeColorConfetti : MonoBehaviour
{
	ParticleSystem ps;
	Color psColor;
	float time;
	float red, green, blue;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		// Resetting here restarts the three-second timer each time the object is enabled again.
		time = 0;
	}

	void Update()
	{
		time = time + Time.deltaTime;
		red = UnityEngine.Random.Range(0.1f, 1f);
		green = UnityEngine.Random.Range(0.1f, 1f);
		blue = UnityEngine.Random.Range(0.1f, 1f);

		psColor = new Color(red, green, blue);

		ps.startColor = psColor;

		if(time > 3)
		{
			gameObject.SetActive(false);
		}
	}
}
