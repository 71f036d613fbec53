/*
 * Plays sound effects and looping background music. Start indexes the serialized bindings by Id,
 * waits for the persistence database, then adds one effects AudioSource and one music AudioSource.
 * FixedUpdate follows the player's music and sound settings and decays per-group delays. A sound
 * is dropped while its group's delay is positive. Static PlaySound routes through
 * MainModel.Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
	[Serializable]
	public class SoundBinding
	{
		public string Id;
		public string Group;
		public AudioClip Clip;
		/// <summary>
		/// Seconds after this clip plays during which every sound in the same Group is skipped; 0
		/// sets no lockout.
		/// </summary>
		public float Delay;
	}

	public class Sounds : MonoBehaviour
	{
		public SoundBinding[] SoundBinding;
		public AudioClip Music;

		private PlayerData playerModel;

		private bool musicOn;
		private bool soundOn;

		private AudioSource musicSource;
		private AudioSource soundSource;

		public Dictionary<string, SoundBinding> SoundMap;
		Dictionary<string, float> delayMap;
		HashSet<string> groups;

		IEnumerator Start()
		{
			SoundMap = new Dictionary<string, SoundBinding>();
			delayMap = new Dictionary<string, float>();
			groups = new HashSet<string>();

			foreach (var sb in SoundBinding)
			{
				// Add throws on a duplicate Id. Each group's delay starts at 0, so the first play
				// succeeds.
				SoundMap.Add(sb.Id, sb);
				delayMap[sb.Group] = 0;
				groups.Add(sb.Group);
			}

			// Sources are created only after the database loads; until then FixedUpdate returns
			// early.
			while (Persistence.Database == null)
				yield return new WaitForSeconds(0.1f);

			playerModel = Persistence.Database.Player;

			soundOn = playerModel.SoundOn;
			soundSource = gameObject.AddComponent<AudioSource>();
			soundSource.volume = soundOn ? 1 : 0;

			musicOn = playerModel.MusicOn;
			musicSource = gameObject.AddComponent<AudioSource>();
			musicSource.priority = 0;
			musicSource.clip = Music;
			musicSource.volume = 0.2f;
			musicSource.loop = true;
			if (musicOn)
				musicSource.Play();
		}

		void FixedUpdate()
		{
			if (Persistence.Database == null || playerModel == null || soundSource == null)
				return;
			
			playerModel = Persistence.Database.Player;

			if (musicOn != playerModel.MusicOn)
			{
				musicOn = playerModel.MusicOn;
				if (musicOn)
					musicSource.Play();
				else
					musicSource.Stop();
			}

			if (soundOn != playerModel.SoundOn)
			{
				soundOn = playerModel.SoundOn;
				soundSource.volume = soundOn ? 1 : 0;
			}

			foreach (var group in groups)
				delayMap[group] -= Time.fixedDeltaTime;
		}

		void DoPlaySound(SoundBinding sb)
		{
			if (delayMap[sb.Group] > 0)
				return;
			
			soundSource.PlayOneShot(sb.Clip);

			if (sb.Delay > 0)
				delayMap[sb.Group] = sb.Delay;
		}

		void DoPlaySound(string id)
		{
			// The indexer throws KeyNotFoundException for an unknown id.
			var sb = SoundMap[id];
			DoPlaySound(sb);
		}

		public static void PlaySound(SoundBinding sb)
		{
			MainModel.Instance.Sounds.DoPlaySound(sb);
		}

		public static void PlaySound(string id)
		{
			if (id == null || id.Length == 0)
				return;
			MainModel.Instance.Sounds.DoPlaySound(id);
		}
	}
}
