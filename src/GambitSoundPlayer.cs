using UnityEngine;
using System.Collections.Generic;
	/// <summary>
	/// Singleton that maps action names to audio sources; a newer instance replaces the old one and
	/// destroys its GameObject.
	/// </summary>
	public class GambitSoundPlayer : MonoBehaviour
	{
		public AudioSource efxSource_Allin;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_Check;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_Deal;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_Flip;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_Fold;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_GatherChips;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_GetChips_Me;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_GetChips_Other;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_MyTurn;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_PlaceChips;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_RaiseChips;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_TickChip;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_TimesUp;                    //Drag a reference to the audio source which will play the sound effects.
		public AudioSource efxSource_Turn;                    //Drag a reference to the audio source which will play the sound effects.
		
		
		public static GambitSoundPlayer instance;
		Dictionary<string,AudioSource> sounds = new Dictionary<string, AudioSource>();
		void Awake()
		{
			if (instance == null)
			{
				instance = this;

				Init();
			}
			else if (instance != this)
			{
				Destroy(instance.gameObject);
				instance = this;
				Init();
			}
		}

		private void Init()
		{ 
			// Dictionary.Add throws on a duplicate key, so Init must run only once per instance.
			sounds.Add(CommonGambitActions.ALLIN,efxSource_Allin); 
			sounds.Add(CommonGambitActions.CHECK,efxSource_Check); 
			sounds.Add(CommonGambitActions.DEAL,efxSource_Deal); 
			sounds.Add(CommonGambitActions.FLIP,efxSource_Flip); 
			sounds.Add(CommonGambitActions.FOLD,efxSource_Fold); 
			sounds.Add(CommonGambitActions.GATHERCHIPS,efxSource_GatherChips); 
			sounds.Add(CommonGambitActions.GETCHIPS_ME,efxSource_GetChips_Me); 
			sounds.Add(CommonGambitActions.GETCHIPS_OTHER,efxSource_GetChips_Other); 
			sounds.Add(CommonGambitActions.MYTURN,efxSource_MyTurn); 
			// BET and CALL share the same chip-placing sound.
			sounds.Add(CommonGambitActions.BET,efxSource_PlaceChips); 
			sounds.Add(CommonGambitActions.CALL,efxSource_PlaceChips); 
			sounds.Add(CommonGambitActions.RAISE,efxSource_RaiseChips); 
			sounds.Add(CommonGambitActions.TICKCHIP,efxSource_TickChip); 
			sounds.Add(CommonGambitActions.TIMESUP,efxSource_TimesUp); 
			sounds.Add(CommonGambitActions.TURN, efxSource_Turn); 
		}

		/// <summary>
		/// Unknown names are ignored silently. With checkIsPlaying, a sound already playing is not
		/// restarted.
		/// </summary>
		public void PlaySound(string name, bool checkIsPlaying = false)
		{
			AudioSource source; 
			var ok = sounds.TryGetValue(name, out source);
			if (ok)
				PlaySound(source,checkIsPlaying);
		}
		
		private void PlaySound(AudioSource source, bool checkIsPlaying=false)
		{
			// Skipped entirely while sound is off and for any unassigned source.
			if (AudioService.IsSoundOn && source != null)
			{
				if (checkIsPlaying)
				{
					if(!source.isPlaying)
						source.Play();
				}
				else			
					source.Play();
			}
		}


	}
