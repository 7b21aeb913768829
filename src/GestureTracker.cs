using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the recent samples of a single touch.
/// </summary>
public class GestureTracker {
	private Vector3 firstSample;
	private readonly int kMaxSamples = 20;

	public GestureTracker(Vector3 position) {
		FirstSample = position;
		LastSample = position;
		// Add is only called while Count is below Capacity, so the list never grows past 20
		// entries and then acts as a ring buffer.
		Samples = new List<Vector3>(kMaxSamples);
		Samples.Add(position);
		TotalTime = 0.0f;
		Index = 0;
	}

	public List<Vector3> Samples { get; private set; }

	/* 
	 * The oldest sample kept once the sample buffer is full.
	 */
	public Vector3 FirstSample {
		get {
			// Once full, Index points at the oldest entry. For example, after the first sample and
			// 20 updates, Index is 1 and Samples[1] is the oldest.
			return Samples.Count < Samples.Capacity ? firstSample : Samples[Index];
		}
		private set {
			firstSample = value;
		}
	}

	public Vector3 LastSample { get; private set; }
	public float TotalTime { get; private set; }
	public int Index { get; private set; }

	/// <summary>
	/// Adds a sample, overwriting the oldest one when the buffer is full.
	/// </summary>
	public void Update(Vector3 position, float deltaTime) {
		LastSample = position;
		if(Samples.Count < Samples.Capacity) {
			Samples.Add(position);
		}
		else {
			Samples[Index] = position;
			Index = (Index + 1) % Samples.Capacity;
		}
		TotalTime += deltaTime;
	}
}
