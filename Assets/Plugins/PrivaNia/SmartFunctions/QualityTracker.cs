/*
 * Watches the frame rate in a coroutine and steps Unity's quality level down or up when fps stays
 * below minFPS or above maxFPS for long enough. SetUpQualityChange must run first to load the
 * level names and the current level; the caller then starts Track as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lanneza
{
public class QualityTracker
{
	public float fps;
	public float minFPS;
	public float maxFPS;
	public float averageDeltaTime = -1;

	int frameCount;
	float startTime;

	public float minTimer;
	public float maxTimer;
	public float normalTimer;

	int minCounter;
	int maxCounter;

	bool minTiming;
	bool maxTiming;

	public float waitTime;

	public void SetUpQualityChange(float minFPS, float maxFPS, float waitTime, bool applyExpensiveChanges = false)
	{
		this.minFPS = minFPS;
		this.maxFPS = maxFPS;
		this.waitTime = waitTime;
		this.applyExpensiveChanges = applyExpensiveChanges; 

		qualityLevels = QualitySettings.names;
		currentQuality = QualitySettings.GetQualityLevel();
	}

	public string[] qualityLevels;
	public int currentQuality;
	bool applyExpensiveChanges;

	public IEnumerator Track()
	{
		startTime = Time.realtimeSinceStartup;
		while (true) {
			// fps is taken from the last frame's delta alone, while averageDeltaTime averages real
			// time over every frame since Track began.
			fps = 1 / Time.deltaTime;
			frameCount++;
			averageDeltaTime = (Time.realtimeSinceStartup - startTime) / frameCount; 
			// Slow and fast time build up separately; in-range frames after either one add to
			// normalTimer, and in-range time longer than waitTime cancels both.
			if (fps < minFPS) {
				minTiming = true;
				minCounter++;
				minTimer += Time.deltaTime;
			}
			else if (fps > maxFPS) {
				maxTiming = true;
				maxCounter++;
				maxTimer += Time.deltaTime;
			}
			else if (minTiming || maxTiming) {
				normalTimer += Time.deltaTime;

				if (normalTimer > waitTime) {
					ResetCounters();
				}
			}
			else {
				normalTimer = 0;
			}

			if (minTimer > waitTime) {
				// Example: waitTime 2, minTimer 2.1 and normalTimer 0.5 give 2.1 / 2.6 ≈ 0.81 >
				// 0.75, so quality drops one level; the counters reset either way.
				float delay = minTimer / (minTimer + normalTimer);

				if (delay > 0.75f) {
					if (currentQuality > 0) {
						currentQuality--;
						QualitySettings.DecreaseLevel(applyExpensiveChanges);
						Debug.LogWarning("Quality level set to: " + qualityLevels[currentQuality] + "( " + (currentQuality + 1) + " of " + qualityLevels.Length + ")");
					}
				}

				ResetCounters();
			}
			if (maxTimer > waitTime) {
				float delay = maxTimer / (maxTimer + normalTimer);

				if (delay > 0.75f) {
					if (currentQuality < qualityLevels.Length - 1) {
						currentQuality++;
						QualitySettings.IncreaseLevel(applyExpensiveChanges);
						Debug.LogWarning("Quality level set to: " + qualityLevels[currentQuality] + "( " + (currentQuality + 1) + " of " + qualityLevels.Length + ")");
					}
				}

				ResetCounters();
			}

			yield return null;
		}
	}

	void ResetCounters()
	{
		minTimer = 0;
		maxTimer = 0;
		minTiming = false;
		maxTiming = false;

		minCounter = 0;
		maxCounter = 0;
		normalTimer = 0;
	}
}
}
