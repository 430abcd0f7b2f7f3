/*
 * Every half second of real time, divides the frames counted by the elapsed time and shows the
 * result with the target frame rate. Awake destroys the GameObject, so the readout is removed as
 * soon as it is created.
 */
using System.Collections;
using TMPro;
using UnityEngine;

class DisplayFPS : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI _text;

	public int FramesPerSec { get; set; }

	void Awake()
	{
		Destroy(gameObject);
	}
	
	void OnEnable()  
	{
		StartCoroutine(FPS());
	}

	IEnumerator FPS() 
	{
		var frequency = 0.5f;
		while(true)    
		{
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(frequency);
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;
			// For example, 30 frames in 0.5 seconds gives 60 fps.
			FramesPerSec = Mathf.RoundToInt(frameCount/timeSpan);
			_text.text = FramesPerSec + " fps\n(max: " + Application.targetFrameRate + ")";
		}
	}
}
