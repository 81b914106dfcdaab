// Stand-in for Unity's ParticleSystem (engine not rebuilt): a state holder on the stand-in's Time, no particles are
// simulated. It plays from Play for its duration (until Stop when looping); its particles live startLifetime longer.
using System;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5, startSize = 1, startLifetime = 5;
		public bool loop = true;
		bool playing;
		float startTime, stopTime = float.NegativeInfinity;

		// When emitting ends (or ended).
		float EndTime { get { return !playing ? stopTime : loop ? float.PositiveInfinity : startTime + duration; } }
		public bool isPlaying { get { return Time.time < EndTime; } }
		public bool IsAlive(bool withChildren)
		{
			if (Time.time < EndTime + startLifetime) return true;
			if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this && c.IsAlive(false)) return true;
			return false;
		}
		// Play, Stop and Clear act on the child systems too, as Unity's do by default.
		// (Clear drops the particles of a stopped system; a playing one goes on emitting.)
		public void Play() { foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) { c.playing = true; c.startTime = Time.time; } }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			foreach (var c in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
				if (c.playing) { c.stopTime = Math.Min(Time.time, c.EndTime); c.playing = false; }
		}
		public void Clear() { foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (!c.playing) c.stopTime = float.NegativeInfinity; }
	}
}
