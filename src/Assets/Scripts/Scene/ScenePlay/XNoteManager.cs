/*
 * Runs one play of a note track against its own clock, the static currentTime, and keeps the
 * music, note objects and scoring in step with it. Play() resets state and picks the audio source.
 * It also makes the first sound note that has a clip the main music, gives every later sound note
 * its own player object and loads any replay data. Each Update advances the clock, fires due
 * replay events, takes note objects from pools ahead of their play time and starts sound notes
 * when their time is reached. OnDecideNote grades every key event into the shared ZScore and
 * begins the death sequence when HP reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZExtention;

public class XNoteManager : MonoBehaviour {
	public XPlayManager playerManager;
    public GameObject RingNotePrefab;
    public GameObject LongNotePrefab;
    public GameObject LinkNotePrefab;
    public GameObject SoundNotePrefab;
    public XPlayStatus playStatus;
    public GameObject VisManager;           // Visualizer manager

    public XDecideRing objDecideRing;
    public XNoteHitEffect noteHitEffect;

    public GameObject stumTimeButton;
    public GameObject screenBlur;

    AudioSource m_mainAudio;

	/// <summary>
	/// Pools of note components. A slot is reused whenever its isActive is false, and a new object
	/// is appended when no slot is free, so the lists only grow during play.
	/// </summary>
	List<XRingNote> m_ringNotes = new List<XRingNote>();
	List<XLongNote> m_longNotes = new List<XLongNote>();
	List<XSlideNote> m_linkNotes = new List<XSlideNote>();

	/// <summary>
	/// Player objects for every sound note except the main music note, filled by Play() and keyed
	/// by the note data itself.
	/// </summary>
	Dictionary<ZNoteData, GameObject> m_soundDic = new Dictionary<ZNoteData, GameObject>();

	public float noteDistance = 290f;

	int m_iShowNote;					// 다음 보여줘야할 Note Index
	int m_iUpdateNote;					// 다음 갱신명령 내려야 할 Note Index

	ZScore m_Score;

	enum ePlayState { ST_STOP = 0, ST_PLAYING, ST_PAUSE };
	ePlayState m_iPlayState = ePlayState.ST_STOP;

	/// <summary>
	/// Song clock in seconds, shared through the class so others can read it (XPlayControl shows
	/// it). It advances with Time.deltaTime, so it follows Time.timeScale.
	/// </summary>
	public static float currentTime = 0;

	/// <summary>
	/// Countdown to the next check of main-music drift, refilled to 2 seconds after each check.
	/// </summary>
	float m_deltaTime;
	/// <summary>
	/// Replay item-use times. A value of 0 means none is pending, and each is set back to 0 once it
	/// fires.
	/// </summary>
	float m_fReplayTimeMachine;
	float m_fReplayShield;

	/// <summary>
	/// Recorded replay times. Only the head of each queue is compared, so at most one entry fires
	/// per frame and entries must be in order to fire on time.
	/// </summary>
	Queue<float> m_fReplayStumTime = new Queue<float>();
	Queue<float> m_fReplayAddScoreTime = new Queue<float>();

    public ZNoteTrack noteTrack { get { return ZGameMusic.CurMusic.noteTrack; } }
    /// <summary>
    /// Play position as a fraction of the track, e.g. 30 s into a 120 s track gives 0.25, read by
    /// the seek slider.
    /// </summary>
    public float currentPos { get { return noteTrack != null ? currentTime / noteTrack.PlayTime : 0f; } }
    public float endTime { get { return noteTrack != null ? noteTrack.PlayTime : 0f; } }

    public bool isPause { get { return (m_iPlayState == ePlayState.ST_PAUSE); } }

    public bool isShieldEnabled { get { return playStatus.m_bShield; } }

	/// <summary>
	/// The first sound note whose clip loaded; its clip plays on m_mainAudio, so audio time equals
	/// currentTime minus this note's fPlayTime.
	/// </summary>
	ZNoteData m_bgmNote;

	/// <summary>
	/// Index of the last pool slot used for each kind, so the next search starts just after it.
	/// </summary>
	int iRingNote;
	int iLongNote;
	int iSlideNote;

	Vector3 m_vAcceleration;

	/// <summary>
	/// Pre-creates 12 ring, 8 long and 5 link notes, inactive and parented here. It also registers
	/// this manager in XBaseNote.noteManager, which OnDestroy clears.
	/// </summary>
	void Awake() {
		XBaseNote.noteManager = this;

		for (int i = 0; i < 12; ++i) {
            GameObject obj = Instantiate(RingNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.parent = transform;
            obj.SetActive(false);
			m_ringNotes.Add(obj.GetComponent<XRingNote>());
		}

		for (int i = 0; i < 8; ++i) {
            GameObject obj = Instantiate(LongNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.parent = transform;
            obj.SetActive(false);
			m_longNotes.Add(obj.GetComponent<XLongNote>());
		}

		for (int i = 0; i < 5; ++i) {
            GameObject obj = Instantiate(LinkNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            obj.transform.parent = transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.SetActive(false);
			m_linkNotes.Add(obj.GetComponent<XSlideNote>());
		}

		iRingNote = 0;
		iLongNote = 0;
		iSlideNote = 0;

		screenBlur.gameObject.SetActive(false);

		m_iPlayState = ePlayState.ST_STOP;
        currentTime = 0.0f;
	}

	void Start() {
	}

	/// <summary>
	/// Ignored while stopped. Losing focus during play pauses the game through XPlayManager. On
	/// return, if the game is still paused, the main audio is paused again so it stays silent until
	/// Resume.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (m_iPlayState == ePlayState.ST_STOP) {
			return;
		}

        if (pauseStatus) {
            XPlayManager.instance.GamePause();
        }
        else {
            if (m_iPlayState == ePlayState.ST_PAUSE) {
                m_mainAudio.Pause();
            }
        }
	}

	void Update() {

        if (m_iPlayState != ePlayState.ST_PLAYING)
            return;

        currentTime += Time.deltaTime;

        // Every 2 seconds the expected music time is compared with the clock. E.g. music note at
        // 1.5 s and audio at 10.0 s give 11.5. If currentTime is 11.7, the gap of 0.2 exceeds 0.1,
        // so the audio seeks to 10.2.
        m_deltaTime -= Time.deltaTime;

		if (m_deltaTime <= 0f) {
			m_deltaTime = 2f;
			if (m_mainAudio.isPlaying) {
				float tempTime = m_bgmNote.fPlayTime + m_mainAudio.time;
				if (Mathf.Abs(currentTime - tempTime ) > 0.1f) {
					m_mainAudio.time = currentTime - m_bgmNote.fPlayTime;

					Debug.Log("main audio sync");
				}
			}
		}

		// Replays recorded stum-time presses, score additions and item uses once the clock passes
		// their saved times.
		if (ZGameMusic.CurMusic.isReplay) {
			if (m_fReplayStumTime.Count > 0 && currentTime >= m_fReplayStumTime.Peek()) {
				OnButtonStumTime();
				m_fReplayStumTime.Dequeue();
			}
			
			if (m_fReplayAddScoreTime.Count > 0 && currentTime >= m_fReplayAddScoreTime.Peek()) {
				AddNoteScore();
				m_fReplayAddScoreTime.Dequeue();
			}

			if (m_fReplayTimeMachine > 0f && currentTime >= m_fReplayTimeMachine) {
				playStatus.OnClickTimeMachine();
				m_fReplayTimeMachine = 0f;
			}

			if (m_fReplayShield > 0f && currentTime >= m_fReplayShield) {
				playStatus.OnClickShield();
				m_fReplayShield = 0f;
			}
		}

		// 곡 종료
		if (currentTime >= noteTrack.PlayTime) {
            // End of track. Success is set in every mode. Tool mode only stops, keeping the clock
            // where it is. Otherwise it plays the success sound, resets the clock and indices,
            // drops the music clip and opens the result 0.5 s later.
            m_iPlayState = ePlayState.ST_STOP;
            m_Score.bSuccess = true;
            if (!ZGameApp.bToolMode) {

                XPlayManager.instance.PlaySound(XPlayManager.SND.PLAY_SUCCESS);

                currentTime = 0f;
				m_iShowNote = 0;
				m_iUpdateNote = 0;

				m_iPlayState = ePlayState.ST_STOP;
				objDecideRing.Stop();

				if (m_bgmNote != null) {
					m_mainAudio.Stop();
                    m_mainAudio.clip = null;
					m_bgmNote = null;
				}

				Invoke("OpenResult", 0.5f);
            }
			return;
		}

		// 보여줘야할 노트
        while( m_iShowNote < noteTrack.m_NoteList.Count ) {

            // Spawns each entry whose show time has come. E.g. with noteShowTime 1.0, a note at
            // 5.0 appears when the clock reaches 4.0. Entries that are not notes only advance the
            // index.
            ZNoteData curr = noteTrack.m_NoteList[m_iShowNote];

            // RING
            // LONG
            // LINK
            // SOUND

            if (curr.fPlayTime - ZGameMusic.CurMusic.noteShowTime <= currentTime) {

            	// note object 생성
            	if (curr.IsNote()) {
					// Pool search for link notes. It first scans from the slot after iSlideNote to
					// the end, then from 0 up to but not including iSlideNote. If neither pass
					// finds an inactive slot, a new object is made and added. Long and ring notes
					// below follow the same pattern.
					if (curr.IsLinkNote()) {
						bool bInput = true;
						for (int i = iSlideNote+1; i < m_linkNotes.Count; ++i) {
							if (m_linkNotes[i].isActive == false) {
	            				m_linkNotes[i].PlayNote(curr);
								iSlideNote = i;
								bInput = false;
								break;
							}
						}
						if (bInput) {
							for (int i = 0; i < iSlideNote; ++i) {
								if (m_linkNotes[i].isActive == false) {
	            					m_linkNotes[i].PlayNote(curr);
									iSlideNote = i;
									bInput = false;
									break;
								}
							}
						}

						if (bInput) {
                            GameObject obj = Instantiate(LinkNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                            obj.transform.parent = transform;
                            obj.transform.localPosition = Vector3.zero;
                            obj.transform.localScale = Vector3.one;
                            XSlideNote note = obj.GetComponent<XSlideNote>();
            				note.PlayNote(curr);
							m_linkNotes.Add(note);
						}
					}
					
					else if (curr.IsLongNote()) {
						bool bInput = true;
						for (int i = iLongNote+1; i < m_longNotes.Count; ++i) {
							if (m_longNotes[i].isActive == false) {
	            				m_longNotes[i].PlayNote(curr);
								iLongNote = i;
								bInput = false;
								break;
							}
						}
						if (bInput) {
							for (int i = 0; i < iLongNote; ++i) {
								if (m_longNotes[i].isActive == false) {
	            					m_longNotes[i].PlayNote(curr);
									iLongNote = i;
									bInput = false;
									break;
								}
							}
						}

						if (bInput) {
                            GameObject obj = Instantiate(LongNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                            obj.transform.parent = transform;
                            XLongNote note = obj.GetComponent<XLongNote>();
            				note.PlayNote(curr);
							m_longNotes.Add(note);
						}
					}
					
					else {
						// Every note that is neither link nor long is shown as a ring note.
						bool bInput = true;
						for (int i = iRingNote+1; i < m_ringNotes.Count; ++i) {
							if (m_ringNotes[i].isActive == false) {
	            				m_ringNotes[i].PlayNote(curr);
								iRingNote = i;
								bInput = false;
								break;
							}
						}
						if (bInput) {
							for (int i = 0; i < iRingNote; ++i) {
								if (m_ringNotes[i].isActive == false) {
	            					m_ringNotes[i].PlayNote(curr);
									iRingNote = i;
									bInput = false;
									break;
								}
							}
						}

						if (bInput) {
                            GameObject obj = Instantiate(RingNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                            obj.transform.parent = transform;
                            XRingNote note = obj.GetComponent<XRingNote>();
            				note.PlayNote(curr);
							m_ringNotes.Add(note);
						}
					}
				}

                m_iShowNote++;
            }
            else {
                break;
            }

        }

		// 갱신명령 내려야할 노트
		while( m_iUpdateNote < noteTrack.m_NoteList.Count ) {

            // At each entry's play time, sound notes start. The main music seeks to the frame's
            // lateness (currentTime minus fPlayTime) so a late frame does not shift it, while
            // other sound notes start from 0. Other entries only advance the index.
            ZNoteData curr = noteTrack.m_NoteList[m_iUpdateNote];

            if( curr.fPlayTime <= currentTime) {
            	if (curr.IsSound()) {
            		if (m_bgmNote == curr) {
						m_mainAudio.time = currentTime - curr.fPlayTime;
						m_mainAudio.Play();
            		} else {
	            		if (m_soundDic.ContainsKey(curr)) {
	            			m_soundDic[curr].GetComponent<XSoundNote>().PlaySound(0f);
	            		} else {
	            			Debug.Log("Can't found Sound"); 
	            		}
            		}
				}
                m_iUpdateNote++;
            } else {
                break;
            }
        }

		// Gyro Sensor
		if (ZGameApp.bGyroSensor && ZGameMusic.CurMusic.isRecord) {
			// When recording with the gyro option on, a z acceleration beyond 1.6 counts as a
			// stum-time press, and this can happen on each frame it holds.
			if (Mathf.Abs(Input.acceleration.z) >  1.6f) {
				OnButtonStumTime();
			}
		}

	}

	void OnDestroy() {
		XBaseNote.noteManager = null;
	}
		
	/// <summary>
	/// Starts a play from the beginning, stopping any current one first. The release window is
	/// badTime/2 + 0.2, e.g. badTime 0.4 gives 0.4 s.
	/// </summary>
	public bool Play() {

		if (m_iPlayState != ePlayState.ST_STOP) {
			Stop();
		}

        currentTime = 0f;

		XBaseNote.releaseTime = ZGameMusic.CurMusic.badTime / 2f + 0.2f;

        if (ZGameApp.bVisualizer) {
            m_mainAudio = this.VisManager.audio;
        }
        else {
            m_mainAudio = audio;
        }
		m_mainAudio.Stop();
		m_mainAudio.time = 0f;
		// Music pitch follows Time.timeScale so the music keeps pace with the scaled clock.
		m_mainAudio.pitch = Time.timeScale;
		stumTimeButton.collider.enabled = true;

		// For a replay, auto play is turned off, the recorded times are queued and the stum button
		// stops taking touches, so only recorded presses fire.
		if (ZGameMusic.CurMusic.isReplay) {
			if(ZGameApp.bAutoPlay) {
				ZGameApp.bAutoPlay = false;
			}

			float[] stumTimes = ZGameMusic.CurMusic.loadData.GetStumTime();
			foreach (float i in stumTimes) {
				m_fReplayStumTime.Enqueue(i);
			}

			float[] addScoreTimes = ZGameMusic.CurMusic.loadData.GetAddScoreTime();
			foreach (float i in addScoreTimes) {
				m_fReplayAddScoreTime.Enqueue(i);
			}

			m_fReplayTimeMachine = ZGameMusic.CurMusic.loadData.GetItemTime((int)ITEM_ID.TIMEMACHINE);
			m_fReplayShield = ZGameMusic.CurMusic.loadData.GetItemTime((int)ITEM_ID.SHIELD);

			stumTimeButton.collider.enabled = false;
		}

		m_bgmNote = null;
		// The first sound note with a loadable clip becomes the main music; later ones each get an
		// XSoundNote object, and notes already in the dictionary are skipped.
		foreach (ZNoteData note in noteTrack.m_NoteList) {
			if (note.IsSound()) {
                AudioClip clip = noteTrack.GetSound(note.iData);
				if (clip != null) {
					if (m_bgmNote == null) {
						// Main bgm
						m_bgmNote = note;
						m_mainAudio.clip = clip;
						m_mainAudio.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
					} else if(!m_soundDic.ContainsKey(note)) {
                        GameObject obj = Instantiate(SoundNotePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                        obj.transform.parent = transform;
                        obj.transform.localPosition = Vector3.one;
                        obj.transform.localScale = Vector3.zero;
                        obj.GetComponent<XSoundNote>().Init(clip);
						m_soundDic.Add(note, obj);
					}
				}
				
			}
		}

		if (m_Score != null) {
			m_Score = null;
		}

		// A fresh score for each play; both note indices restart so Update scans the track from
		// its first entry.
		m_Score = new ZScore();
		m_iShowNote = 0;
		m_iUpdateNote = 0;
		m_iPlayState = ePlayState.ST_PLAYING;

        objDecideRing.Play(noteTrack.BeatTime);
        playStatus.Init();
		playStatus.UpdateStatus(m_Score, NoteDecide.NONE);

		return true;
	}
		
	/// <summary>
	/// Starts from a fraction of the track, and only while stopped; it returns false otherwise or
	/// when there is no track. E.g. 0.5 of a 120 s track starts at 60 s. It needs m_mainAudio,
	/// m_bgmNote and m_soundDic as left by an earlier Play(), and does not reset the score.
	/// </summary>
	public bool Play(float curPos) {
        
		if (m_iPlayState == ePlayState.ST_STOP) {
			if (noteTrack == null)
				return false;

			float time = curPos * noteTrack.PlayTime;

			currentTime = time;
			m_iShowNote = 0;
			m_iUpdateNote = 0;
			m_iPlayState = ePlayState.ST_PLAYING;

            // Notes whose show time is already past are skipped without being spawned.
            while (m_iShowNote < noteTrack.m_NoteList.Count) {

                ZNoteData curr = noteTrack.m_NoteList[m_iShowNote];

                if (curr.fPlayTime - ZGameMusic.CurMusic.noteShowTime <= currentTime) {
                    m_iShowNote++;
                }
                else {
                    break;
                }
			}

			while (m_iUpdateNote < noteTrack.m_NoteList.Count) {

                ZNoteData curr = noteTrack.m_NoteList[m_iUpdateNote];

                if (curr.fPlayTime <= currentTime) {
                	if (curr.IsSound()) {
	            		if (m_bgmNote == curr) {
							m_mainAudio.time = currentTime - curr.fPlayTime;
							m_mainAudio.pitch = Time.timeScale;
							m_mainAudio.Play();
	            		} else {
                            AudioClip clip = noteTrack.GetSound(curr.iData);
                            // Other sound notes start only if their clip would still be sounding.
                            // E.g. a note at 50 s with a 15 s clip, seeked to 60 s, plays from 10
                            // s in.
                            if (clip != null && curr.fPlayTime + clip.length > currentTime) {
	            				if (m_soundDic.ContainsKey(curr)) {
	            					m_soundDic[curr].GetComponent<XSoundNote>().PlaySound(currentTime - curr.fPlayTime);
	            				}
                            }
	            		}
					}
                    m_iUpdateNote++;
                } else {
                    break;
                }
            }

			objDecideRing.Play(0f);
            
			print("NoteTrack Play " + curPos);
			return true;
		}
		return false;

	}

	/// <summary>
	/// Clears the clock, indices and replay data and pauses the main audio. OnStop is broadcast to
	/// this object and its children, reaching pooled notes parented here. The score is left for the
	/// result screen.
	/// </summary>
	public bool Stop() {
		currentTime = 0f;
		m_iShowNote = 0;
		m_iUpdateNote = 0;
		m_iPlayState = ePlayState.ST_STOP;
		m_fReplayTimeMachine = 0f;
		m_fReplayShield = 0f;
		m_fReplayStumTime.Clear();
		m_fReplayAddScoreTime.Clear();

		m_mainAudio.Pause();
		objDecideRing.Stop();
		gameObject.BroadcastMessage("OnStop", SendMessageOptions.DontRequireReceiver);
		return true;
	}

	/// <summary>
	/// Only acts while playing; the return value tells whether the state changed.
	/// </summary>
	public bool Pause() {
		if (m_iPlayState == ePlayState.ST_PLAYING) {
			m_iPlayState = ePlayState.ST_PAUSE;
			m_mainAudio.Pause();
			foreach (var pair in m_soundDic) {
				pair.Value.GetComponent<XSoundNote>().OnPause();
			}
			playStatus.Pause();
			objDecideRing.Stop();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only acts while paused. The time-machine scale is applied again if that item is on. The
	/// music seeks and plays only once the clock has passed its start, otherwise Update starts it.
	/// It expects m_bgmNote to be set.
	/// </summary>
	public bool Resume() {
		if (m_iPlayState == ePlayState.ST_PAUSE) {
			m_iPlayState = ePlayState.ST_PLAYING;

			if (playStatus.m_bTimeMachine) {
				Time.timeScale = ZGameApp.itemTimeMachineScale;
			}

			if (currentTime >= m_bgmNote.fPlayTime) {
				m_mainAudio.time = currentTime - m_bgmNote.fPlayTime;
				m_mainAudio.pitch = Time.timeScale;
				m_mainAudio.Play();
			}

			foreach (var pair in m_soundDic) {
				pair.Value.GetComponent<XSoundNote>().OnResume();
			}
			playStatus.Resume();
			objDecideRing.Play(0f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// When recording, every press is saved, even one the score rejects; the effects run only when
	/// EnableStumTime accepts it.
	/// </summary>
	public void OnButtonStumTime() {
		if (ZGameMusic.CurMusic.isRecord) {
			ZGameMusic.CurMusic.saveData.AddStum(currentTime);
		}

        if (m_Score.EnableStumTime()) {

            XPlayManager.instance.PlaySound(XPlayManager.SND.STUM_TIME);
            noteHitEffect.EnableStumTime();
            playStatus.EnableStumTime(m_Score);
            objDecideRing.EnableStumTime(m_Score.nStumTime);

        }
        
	}

	public void OnDisableStumTime() {
        noteHitEffect.DisableStumTime();
        m_Score.DisableStumTime();
        objDecideRing.DisableStumTime();
    }

	public void OnUseItem(ITEM_ID itemID) {
        if (ZGameMusic.CurMusic.isRecord) {
		    ZGameMusic.CurMusic.saveData.AddItem((int)itemID, currentTime);
        }
    }

	/// <summary>
	/// Records the time when recording, so a replay can fire this call again at the same moment.
	/// </summary>
	public void AddNoteScore() {
		if (ZGameMusic.CurMusic.isRecord) {
			ZGameMusic.CurMusic.saveData.AddScoreTime(currentTime);
		}
        m_Score.AddNoteScore();
		playStatus.AddScoreEffect(m_Score);
        playStatus.UpdateStatus(m_Score, NoteDecide.NONE);
	}

	public void EnableStumStarter() {
        m_Score.EnableStumStarter();
        playStatus.UpdateStatus(m_Score, NoteDecide.NONE);
    }

	public NoteDecide OnDecideNote(XBaseNote note, KeyEvent keyEvent, float decideTime = -1f, float replayTime = 0f) {
		return OnDecideNote(note.noteID, note.notePos, note.noteKey, note.noteKind, keyEvent, decideTime, replayTime);
	}

	/// <summary>
	/// Same as the other overload, but judges with the key taken from the link data.
	/// </summary>
	public NoteDecide OnDecideNote(XBaseNote note, ZLinkData linkData, KeyEvent keyEvent, float decideTime, float replayTime = 0f) {
		return OnDecideNote(note.noteID, note.notePos, linkData.iKey, note.noteKind, keyEvent, decideTime, replayTime);
	}

	/// <summary>
	/// Grades one key event. In a replay, any event other than KEY_PASS is graded against its
	/// recorded replayTime; otherwise against currentTime. Nothing happens while stopped.
	/// </summary>
	public NoteDecide OnDecideNote(int noteID, Vector3 notePos, NoteKey noteKey, NoteKind noteKind, KeyEvent keyEvent, float decideTime, float replayTime) {

		if (m_iPlayState == ePlayState.ST_STOP)
			return NoteDecide.NONE;

        NoteDecide result;

        if (ZGameMusic.CurMusic.isReplay && keyEvent != KeyEvent.KEY_PASS) {
            result = CheckDecide(decideTime, replayTime, keyEvent);
        }
        else {
            result = CheckDecide(decideTime, currentTime, keyEvent);
        }

        // Long and link notes are graded one step up: COOL or GOOD become GREAT and BAD becomes
        // COOL, while MISS stays.
        if (noteKind == NoteKind.LINK || noteKind == NoteKind.LONG) {
			if (result != NoteDecide.MISS) {
	            switch (result) {
	            case NoteDecide.COOL:
	            case NoteDecide.GOOD:
	            	result = NoteDecide.GREAT;
	                break;

	            case NoteDecide.BAD:
	            	result = NoteDecide.COOL;
	                break;
	            }
			}
        }

        // When recording, down, up and out events are saved with the note ID; KEY_PASS is not
        // saved.
        if (ZGameMusic.CurMusic.isRecord) {
            switch (keyEvent) {
            case KeyEvent.KEY_DOWN:
                ZGameMusic.CurMusic.saveData.AddDown(noteID, currentTime);
                break;
            case KeyEvent.KEY_UP:
                ZGameMusic.CurMusic.saveData.AddUp(noteID, currentTime);
                break;
            case KeyEvent.KEY_OUT:
                ZGameMusic.CurMusic.saveData.AddOut(noteID, currentTime);
                break;
            }
        }

		m_Score.Decide(result);

		playStatus.UpdateStatus(m_Score, result);
		objDecideRing.DecideEffect(noteKey, noteKind);

		// At zero HP, outside tool mode, time and pitch go back to 1 and play stops before the
		// death sequence. A MISS vibrates only outside replays, and the hit effect shows only for
		// other grades.
		if (m_Score.nCurHP == 0) {
			if (!ZGameApp.bToolMode) {
				Time.timeScale = 1f;
				m_mainAudio.pitch = 1f;
				m_iPlayState = ePlayState.ST_STOP;
				playStatus.ShowDieEffect();
				StartCoroutine(ShowDieEffect());
			}
		} else if (result == NoteDecide.MISS) {
			if (!ZGameMusic.CurMusic.isReplay) {
				if (ZGameApp.bVibration) {
					Handheld.Vibrate();
				}
			}
		} else {
			noteHitEffect.ShowEffect(notePos);
		}

		return result;
	}

	/// <summary>
	/// Maps the distance between the two times onto the score's windows, from narrowest to widest.
	/// A key release subtracts badTime/2 first, e.g. badTime 0.4 and a release 0.25 s off leaves
	/// 0.05. The diff can go negative, which still grades GREAT.
	/// </summary>
	public NoteDecide CheckDecide(float decTime, float curTime, KeyEvent keyEvent) {
		NoteDecide result = NoteDecide.MISS;
		float diff = Mathf.Abs(curTime - decTime);

        if (keyEvent == KeyEvent.KEY_UP) {
            diff -= (ZGameMusic.CurMusic.badTime / 2);
        }

		if (diff <= m_Score.decideGreatTime) {
			result = NoteDecide.GREAT;
		} else if (diff <= m_Score.decideCoolTime) {
			result = NoteDecide.COOL;
		} else if (diff <= m_Score.decideGoodTime) {
			result = NoteDecide.GOOD;
		} else if (diff <= m_Score.decideBadTime) {
			result = NoteDecide.BAD;
		}

		// With the shield on, BAD and MISS are raised to GOOD.
		if (playStatus.m_bShield) {
			if (result == NoteDecide.BAD || result == NoteDecide.MISS) {
				result = NoteDecide.GOOD;
			}
        }

		return result;
	}

	/// <summary>
	/// Death sequence. It blurs the screen, waits 0.1 s and stops play. Then it bursts each
	/// still-active note 0.15 s apart in ring, long, link order, drops the music and opens the
	/// result after 1 s.
	/// </summary>
	IEnumerator ShowDieEffect() {

        XPlayManager.instance.PlaySound(XPlayManager.SND.PLAY_FAIL);

		screenBlur.gameObject.SetActive(true);
		UITweener tween = screenBlur.GetComponent<UITweener>();
		tween.enabled = true;
		tween.Reset();
		tween.Play(true);

		yield return new WaitForSeconds(0.1f);

		Stop();

		foreach (var obj in m_ringNotes) {
			if (obj.isActive) {
				noteHitEffect.ShowEffect(obj.transform.position);
				obj.OnStop();
				yield return new WaitForSeconds(0.15f);
			}
		} 

		foreach (var obj in m_longNotes) {
			if (obj.isActive) {
				noteHitEffect.ShowEffect(obj.transform.position);
				obj.OnStop();
				yield return new WaitForSeconds(0.15f);
			}
		} 

		foreach (var obj in m_linkNotes) {
			if (obj.isActive) {
				noteHitEffect.ShowEffect(obj.transform.position);
				obj.OnStop();
				yield return new WaitForSeconds(0.15f);
			}
		} 

		if (m_bgmNote != null) {
			m_mainAudio.Stop();
			m_mainAudio.clip = null;
			m_bgmNote = null;
		}
		Invoke("OpenResult", 1f);
	}

	/// <summary>
	/// Restores the blur sprite's color and hides it before handing the final score to the result
	/// screen.
	/// </summary>
	void OpenResult() {
		screenBlur.GetComponent<UISprite>().color = new Color32(0,0,0,95);
		screenBlur.gameObject.SetActive(false);
		playerManager.OpenGameResult(m_Score);
    }

	/// <summary>
	/// Sound-note pitch always changes; the main audio pitch changes only when both VisManager and
	/// m_mainAudio are set.
	/// </summary>
	public void OnChangePitch(float pitch) {
		foreach (var pair in m_soundDic) {
			pair.Value.GetComponent<XSoundNote>().OnChangePitch(pitch);
		}

        if (VisManager != null & m_mainAudio != null) {
            m_mainAudio.pitch = pitch;
		}
	}
}
