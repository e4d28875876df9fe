/*
 * Plays sound effects and background music from a sound table keyed by ID. PlayFX and PlayBGM only
 * record requests, and Update carries them out once per frame: it switches the music first, then
 * plays the queued effects. Clips are loaded from Resources on first use and cached by table
 * index. Effects share a pool of up to 30 AudioSource components that are added on demand, while
 * music uses one separate source. InitSoundMgr must run before any play or stop call, since the
 * table and arrays are created there.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class SoundMgr : Singleton<SoundMgr>
{
	// 사운드 ID (사운드 리스트의 ID)
	public static class FXChannel
	{
		public const int BOW_DRAW = 10010;
		public const int HIT_WOOD = 10011;
		public const int HIT_BOARD = 10012;
	}

	public static class FxSoundType
	{
		public const int ArrowGet = 9;
		public const int TankLevelUP = 10;
	}

	public enum FX
	{
		Select_SKILL = 11,
		Unselect_SKILL = 12,
	}

	public enum eFXAudioClips
	{
		_playerDrawing = FXChannel.BOW_DRAW,
		_playerHit = 10013,
		_playerShot = 10014,
	}

	private bool _isInit = false;
	Dictionary<int, SoundListData> _dicSoundList;

	AudioClip[]		_arrClip;

	/// <summary>
	/// Sets both the effect source pool size and the per-frame request queue size.
	/// </summary>
	const int		_maxFXCount = 30;
	AudioSource[]	_arrSource;
	/// <summary>
	/// ID last started on each pool slot, -1 until used; StopFX(int) matches against it.
	/// </summary>
	int[]			_arrPlaySourceID;

	AudioSource		_audioBGM;

	int[] _addList = new int[_maxFXCount];
	float[] _addListVolume = new float[_maxFXCount];
	int _addCount = 0;

	int _currentBGMID = -1;
	/// <summary>
	/// Pending music request set by PlayBGM; -1 means no change is waiting.
	/// </summary>
	int _nextBGMID = -1;

	public static SoundMgr Instance
	{
		get { return mInstance; }
		set { mInstance = value; }
	}

	// Use this for initialization
	void Awake()
	{
	}

	void Start()
	{
		InitSoundMgr();
	}

	public void LoadSoundSetting()
	{
	}

	public void InitSoundMgr()
	{
		// The guard makes the call from Start and the call from TitleMgr.Start do the work only
		// once.
		if (_isInit == false)
		{
			LoadSoundSetting();

			ResourceTableData.LoadSoundListData(ref _dicSoundList);
			_addCount = 0;

			// One cache slot per table entry, addressed by the entry's _nIndex, not by its ID.
			_arrClip = new AudioClip[_dicSoundList.Count];
			for (int i = 0; i < _dicSoundList.Count; i++)
			{
				_arrClip[i] = null;
			}

			_arrSource = new AudioSource[_maxFXCount];
			_arrPlaySourceID = new int[_maxFXCount];
			for (int i = 0; i < _maxFXCount; i++)
			{
				_arrSource[i] = null;
				_arrPlaySourceID[i] = -1;
			}
			
			_nextBGMID = -1;
			_currentBGMID = -1;
			_audioBGM = gameObject.AddComponent<AudioSource>();
		}

		this._isInit = true;
	}


	// Update is called once per frame
	void Update()
	{
		// Music changes only when a request is pending and names a different ID from the current
		// one.
		if (_nextBGMID != -1 && _nextBGMID != _currentBGMID) 
		{
			StopBGM();
            _currentBGMID = _nextBGMID;
			_nextBGMID = -1;
			PlayBGMNow(_currentBGMID);
        }

		// Plays every effect queued since the last frame, in request order, then empties the
		// queue.
		for (int i = 0; i < _addCount; i++)
		{
			PlayFXNow(_addList[i], _addListVolume[i]);
		}
		_addCount = 0;
	}

	public AudioClip GetAudioClip(int nID)
	{
		if (_dicSoundList.ContainsKey(nID))
		{
			int nIndex = _dicSoundList[nID]._nIndex;
			// An index past the cache end returns null instead of throwing.
			if (nIndex >= _arrClip.Length)
				return null;

			AudioClip audioClip = _arrClip[nIndex];
			// If the load fails, null is stored, so the next request tries to load again.
			if (audioClip == null)
			{
				audioClip = (AudioClip)Resources.Load(_dicSoundList[nID]._sFileName);			
				_arrClip[nIndex] = audioClip;
			}

			return audioClip;
		}

		return null;
	}

	public void PlayFX(int nID, float volume = 1.0f)
	{
		// Holds at most 30 requests per frame; further calls are dropped until Update drains the
		// queue.
		if (_addCount< _maxFXCount)
		{
			_addList[_addCount] = nID;
			_addListVolume[_addCount] = volume;
			_addCount++;
		}
	}

	public void PlayFXNow(int nID, float volume = 1.0f)
	{
		if (DataMgr.Instance.GetFXFlag() == true)
		{
			if (_dicSoundList.ContainsKey(nID))
			{
				// Length acts as "not found". The scan takes the first existing idle source and
				// stops there, while noting the first empty slot as a fallback. For example, with
				// slots 0–2 playing, slot 3 empty and slot 4 idle, slot 4 is used.
				int nSourceIndex = _arrSource.Length;
				int nNullIndex = _arrSource.Length;
				for (int i = 0; i < _arrSource.Length; i++)
				{
					if (_arrSource[i] == null)
					{
						if (i < nNullIndex)
							nNullIndex = i;
					}
					else if (_arrSource[i].isPlaying == false)
					{
						nSourceIndex = i;
						break;
					}
				}

				// A new AudioSource is added only when no idle one exists. If all 30 exist and are
				// playing, the effect is skipped.
				if (nSourceIndex == _arrSource.Length && nNullIndex < _arrSource.Length)
				{
					_arrSource[nNullIndex] = gameObject.AddComponent<AudioSource>();
					nSourceIndex = nNullIndex;
				}

				if (nSourceIndex < _arrSource.Length)
				{
					_arrPlaySourceID[nSourceIndex] = nID;
					// Looping comes from the table's repeat flag for this ID.
					_arrSource[nSourceIndex].loop = _dicSoundList[nID]._bRepeat;
					_arrSource[nSourceIndex].clip = GetAudioClip(nID);
					_arrSource[nSourceIndex].volume = volume;
					_arrSource[nSourceIndex].Play();
				}
			}
		}
	}

	public void SetBGMPitch(float pitch)
	{
		if (_audioBGM != null)
		{
			_audioBGM.pitch = pitch;
		}
	}

	public void PlayBGM(int nID)
	{
		_nextBGMID = nID;
	}

	public void PlayBGMNow(int nID)
	{
		// With music turned off in DataMgr nothing plays, though Update has already recorded the
		// ID as current.
		if (DataMgr.Instance.GetBGMFlag() == true)
		{
			if (_audioBGM == null)
				_audioBGM = gameObject.AddComponent<AudioSource>();

			_audioBGM.clip = GetAudioClip(nID);
			if (_audioBGM.clip != null)
			{
				_audioBGM.loop = true;
				_audioBGM.volume = 0.3f;
				_audioBGM.Play();
			}
		}
	}

	public void StopAllSound()
	{
		StopBGM();
		StopFX();
	}

	public void StopFX(int nID)
	{
		for (int i=0; i< _maxFXCount; i++)
		{
			if ( _arrPlaySourceID[i] == nID)
			{
				// Stops every slot whose last ID matches, so several copies of the same effect all
				// stop.
				if (_arrSource[i].isPlaying == true)
				{
					_arrSource[i].Stop();
				}
			}
		}
	}

	public void StopBGM()
	{
		if (_currentBGMID != -1 && _audioBGM != null)
		{
			// The current ID is cleared only while music is actually playing; a paused track keeps
			// its ID.
			if (_audioBGM.isPlaying == true)
			{
				_currentBGMID = -1;
				_audioBGM.Stop();
			}
		}

	}

	public void StopFX()
	{
		for (int i = 0; i < _arrSource.Length; i++)
		{
			if (_arrSource[i] != null)
			{
				if (_arrSource[i].isPlaying == true)
				{
					_arrSource[i].Stop();
				}
			}			
		}
	}

	public void PauseBGM()
	{
		if (_currentBGMID != -1 && _audioBGM != null)
		{
			_audioBGM.Pause();
		}		
	}

	public void ResumeBGM()
	{
		// Resuming is skipped while the music setting is off, so a paused track stays paused.
		if (DataMgr.Instance.GetBGMFlag() == true)
		{
			if (_currentBGMID != -1 && _audioBGM != null)
			{
				_audioBGM.UnPause();
			}
		}
	}
}
