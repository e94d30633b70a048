/*
 * Timeline action that plays each listed clip whose ActivateString equals the mark through one
 * PlaySound. If none is assigned, it looks on the same object and logs an error when none is
 * found. Each match reassigns audioClip and plays, in list order.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Views.Base.Sound;
using UnityEngine;

namespace Assets.Views.Base.Common.Animations.TimelineActions
{
	public class AnimationSoundsController: TimelineAction
	{
		[System.Serializable]
		public class AudioClipListItem
		{
			public AudioClip AudioClip;
			public string ActivateString;
		}

		public List<AudioClipListItem> AudioClips;

		public PlaySound PlaySound;

		public override void DoAction(string mark)
		{
			if (AudioClips == null || AudioClips.Count == 0)
			{
				return;
			}

			if (!PlaySound)
			{
				PlaySound = GetComponent<PlaySound>();
			}

			if (!PlaySound)
			{
				Debug.LogError("PlaySoundExtended is null", gameObject);
				return;
			}

			foreach (var c in AudioClips.Where( c => c != null && c.AudioClip && c.ActivateString == mark))
			{
				PlaySound.audioClip = c.AudioClip;
				PlaySound.Play();
			}
		}
	}
}
