/*
 * Runs a portal-based first-person level from the main camera: portals and movable objects
 * register here, the player and loose objects are carried through portal planes, mirror copies are
 * kept posed on the far side, and nested portal views are drawn through a tree of virtual camera
 * poses and stencil masks. Each physics step runs the controller physics, then CheckTeleport, then
 * TeleportDuplicates. Each rendered frame runs OnPreCull, which poses the copies and may move the
 * camera for non-teleporting portals, then OnPreRender, which draws the portal tree, then
 * OnPostRender, which restores the camera, then OnRenderImage for the final post-process. Update
 * handles the first spawn, resets, fades, music crossfades, ending scene loads and cheat keys.
 * OnGUI draws the timed messages and the end credits. Other scripts reach this component through
 * the static Instance set in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class PortalManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so when several managers exist, the one that woke last is the one returned.
    /// </summary>
    public static PortalManager Instance;
    //Portal
    public Material PortalMaterial;
    public Shader PortalMaskShader;
    /// <summary>
    /// RenderPortals and RecursiveDisplayPortal swap every portal's MaskMat between these two
    /// shaders. PortalDisplay2Shader is used while nested views render and PortalDisplayShader for
    /// the main camera pass.
    /// </summary>
    public Shader PortalDisplayShader;
    public Shader PortalDisplay2Shader;
    public Material ClearZBuff;
    public Material FinalPost;
    /// <summary>
    /// Drawn over a portal's mask plane before and after that portal's nested view is rendered. The
    /// increment material gets _StencilVal = depth and the decrement material gets depth + 1.
    /// </summary>
    public Material PortalMaskIncr;
    public Material PortalMaskDec;
    public Mesh PortalMesh;
    public Material CharacterMaterial;

    // Gameplay Variable
    PortalLocation PortalNearCamera;
    /// <summary>
    /// Where Reset places the player. The first Update picks it from the saved "SpawnLocation"
    /// index and otherwise falls back to the first spawn.
    /// </summary>
    public SpawnPoint CurrentSpawn;

    Camera ThisCam;
    /// <summary>
    /// One camera serves every nested portal view. Its transform, projection and rect are
    /// overwritten for each node, so every use must set them first.
    /// </summary>
    public Camera OtherCam;
    private PortalCam OtherPortalCam;
    public Camera MaskCameraCam;
    /// <summary>
    /// Each entry links an original transform, its duplicate and the portal it is nearest to.
    /// TeleportDuplicates and UpdateDuplicates walk this list every step.
    /// </summary>
    public List<PortalDuplicate> Duplicates = new List<PortalDuplicate>();
    public List<DuplicateObj> Dynamics = new List<DuplicateObj>();
    public List<SpawnPoint> Spawns = new List<SpawnPoint>();
    public bool UseNearestPortal = true;
    public bool DrawSecondStep = true;
    public bool DrawPostProcess = true;

    /// <summary>
    /// Overwritten from QualityRecursions by ResetPortalRecursion, so this initial value only lasts
    /// until Start.
    /// </summary>
    int MaxPortalRecursion = 10;
    /// <summary>
    /// Default cutoff distance for drawing a portal view, used when a portal does not set its own
    /// PerPortalDistance.
    /// </summary>
    float MaxPortalViewDistance = 50.0f;
    /// <summary>
    /// Distance by which CameraSpacePlane pushes the oblique clip plane along the portal normal.
    /// </summary>
    public float m_ClipPlaneOffset = 0.3f;
    /// <summary>
    /// Facing threshold used when the viewpoint is within 2 units of a portal. Farther portals use
    /// -0.02 instead.
    /// </summary>
    public float EpsyPortal;
    public int DebugValue;
    public int DebugStencil;
    public int PostProcessMode = 0;
    public Texture StrokeTexture;
    public Texture BlankTexture;
    /// <summary>
    /// Four random values each, sent to FinalPost as _Off1 and _Off2 and refreshed at random in
    /// OnRenderImage.
    /// </summary>
    Color LastOffsets1, LastOffsets2;
    float OffsetTimer = 0;
    public float VisTime1 = 0.1f;
    public float VisTime2 = 0.2f;
    /// <summary>
    /// Reset to 1 in every RenderPortals call. Each accepted portal node takes the next value, so
    /// the root keeps 0.
    /// </summary>
    int GlobalStencilCounter = 1;
    string SpawnMessage = string.Empty;
    /// <summary>
    /// Starts far above 5 so OnGUI shows nothing until DrawMessage sets it back to zero.
    /// </summary>
    float SpawnMessageTimer = 1000.0f;

    public int RemainingArtefact;
    public int TotalArtefact;
    public bool AllPuzzleComplete = false;
    public int NumPuzzleComplete = 0;
    private ScreenOverlay Overlay;
    public Font TextFont;
    public Font EuclidTextFont;
    public GUISkin MySkin;

    public ClosingDoor FinalDoor;
    public bool FinishGame = false;
    public bool FinishGoToEaster = false;
    public bool FinishGoToEnding = false;
    public bool IsEaster = false;
    float SpawnFadeTimer = 0.0f;
    float ExitFadeTimer = 0.0f;

    public bool HasBeenSpawn = false;
    /// <summary>
    /// The recursion cap that is actually enforced during a frame. RecursiveDisplayPortal may halve
    /// it partway through.
    /// </summary>
    int CurrentMaxPortalRecursion = 0;
    public FPSControler Controler;

    private Vector3 LastCameraLocation;

    public bool EnableCheat = false;

    public List<PortalLocation> Portals;
    Vector3 HalfScreen;
    /// <summary>
    /// Counts node visits in one frame's recursion and is used to throttle
    /// CurrentMaxPortalRecursion.
    /// </summary>
    int TotalVisiblePortals;

    public Texture GUIEuclidBack;
    bool EuclidMessage = false;
    float EuclidMessageTimer = 0.0f;
    bool EuclidMessageWantSound = false;
    public AudioClip EuclidMumbleSound;
    public AudioClip ResetKillSound;
    public AudioClip ResetManualSound;
    public AudioClip ResetCubeSound;
    public AudioMixer MusicMixer;
    public AudioMixer SfxMixer;
    public int WarningMessageCounter;
    float WarningTimer = 0.0f;
    /// <summary>
    /// Cached property id for _StencilVal, so the per-portal SetInt calls avoid a string lookup.
    /// </summary>
    int IDStencilVal;
    int CurrentMusic = 0;
    /// <summary>
    /// MusicSources and MusicBaseVolumes are parallel lists. Index i is both the track number used
    /// by ChangeMusic and that track's full volume.
    /// </summary>
    List<AudioSource> MusicSources;
    List<float> MusicBaseVolumes;
    float MusicTransition = 0.0f;
    string DebugText;
    Transform Charac;
    Transform CharacDuplicate;
    float EuclidMessageHideDelay = 3.0f;
    string EuclidMessageText = string.Empty;
    public List<string> EuclidFirst = new List<string>();
    public List<string> EuclidSecond = new List<string>();
    public List<string> EuclidThird = new List<string>();

    public bool UseRectScissor = true;

    /// <summary>
    /// Maps the current quality level through QualityRecursions: level 0 gives 4, level 1 gives 6,
    /// level 2 gives 10. It runs at the start of every RenderPortals, so any halving from the
    /// previous frame is undone.
    /// </summary>
    public void ResetPortalRecursion()
    {
        int QualityLevel = QualitySettings.GetQualityLevel();
        MaxPortalRecursion = QualityRecursions[QualityLevel];
        CurrentMaxPortalRecursion = MaxPortalRecursion;
    }
    /// <summary>
    /// Recomputes completion from scratch on each call. In Easter mode the flag is set only when
    /// there are artefacts and none remain. Otherwise only the presence of the keys Puz01 to Puz04
    /// counts, not their values: three keys give NumPuzzleComplete 3 and false, four give true.
    /// Update opens FinalDoor while the flag is true.
    /// </summary>
    public void UpdateAllPuzzleComplete()
    {
        AllPuzzleComplete = false;
        NumPuzzleComplete = 0;
        if (IsEaster)
        {
            if(TotalArtefact != 0)
                AllPuzzleComplete = RemainingArtefact == 0;
        }
        else
        { 
            if (PlayerPrefs.HasKey("Puz01"))
                NumPuzzleComplete++;
            if (PlayerPrefs.HasKey("Puz02"))
                NumPuzzleComplete++;
            if (PlayerPrefs.HasKey("Puz03"))
                NumPuzzleComplete++;
            if (PlayerPrefs.HasKey("Puz04"))
                NumPuzzleComplete++;
            if (NumPuzzleComplete >= 4)
                AllPuzzleComplete = true;
        }
    }


    /// <summary>
    /// Gathers this object's AudioSource components in component order. That order defines the
    /// music track indices, and each source's starting volume is stored as its full volume for
    /// crossfades.
    /// </summary>
    void Awake()
    {

        MusicSources = new List<AudioSource>();
        MusicBaseVolumes = new List<float>();
        foreach (AudioSource Source in gameObject.GetComponents<AudioSource>())
        {
            MusicSources.Add(Source);
            MusicBaseVolumes.Add(Source.volume);
        }

        CurrentSpawn = null;
        // Instance is assigned here, before any Start runs, so other scripts can register portals
        // and objects from their own Start.
        Instance = this;
        Portals = new List<PortalLocation>();
        Overlay = gameObject.GetComponent<ScreenOverlay>();
        // Looks up the character and its duplicate by child name. A missing child leaves the field
        // null, and UpdateDuplicates then skips the character block.
        Charac = Controler.transform.FindChild("Charac");
        CharacDuplicate = Controler.transform.FindChild("CharacDuplicate");
        WarningMessageCounter = 0;
        IDStencilVal = Shader.PropertyToID("_StencilVal");
        EnableCheat = false;
    }
    // Use this for initialization
    void Start ()
    {
        // OtherPortalCam.Init must run before RenderPortals uses it. The depth texture mode makes
        // a depth texture available to this camera's shaders.
        ResetPortalRecursion();
        ThisCam = gameObject.GetComponent<Camera>();
        OtherPortalCam = OtherCam.GetComponent<PortalCam>();
        OtherPortalCam.Init();
        ThisCam.depthTextureMode = DepthTextureMode.Depth;

        // Seeds both offset colours so the first post-process frames have values before
        // OnRenderImage first refreshes them.
        LastOffsets1 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        LastOffsets2 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        UpdatePostProcessMode();

        UpdateAllPuzzleComplete();
    }

    /// <summary>
    /// Stencil values are handed out in registration order starting at 1, so the first portal gets
    /// 1 and the second 2, and 0 stays free. Registering the same portal twice adds it again with a
    /// new value.
    /// </summary>
    public void RegisterPortal(PortalLocation NewPortal)
    {
        int CurInd = Portals.Count + 1;
        NewPortal.SetStencilValue(CurInd);
        Portals.Add(NewPortal);
    }

    public void RegisterDynamic(DuplicateObj Dyn)
    {
        Dynamics.Add(Dyn);
    }

    public void RegisterDuplicate(PortalDuplicate PL)
    {
        Duplicates.Add(PL);
    }

    /// <summary>
    /// Removes every entry that matches both the original and the portal. The i-- keeps the loop on
    /// the element that shifted into the removed slot, so adjacent matches are not skipped.
    /// </summary>
    public void RemoveDuplicate(Transform Original, PortalLocation OriginalPL)
    {
        for(int i = 0; i < Duplicates.Count; i ++)
        {
            PortalDuplicate Cur = Duplicates[i];
            if (Cur.Original == Original && Cur.NearestPortal == OriginalPL)
            {
                Duplicates.RemoveAt(i);
                i--;
            }
        }
    }

    void ClearZBuffer()
    {
        // Draws one quad covering the whole 0..1 orthographic viewport with ClearZBuff, with the
        // GL matrices saved and restored around it.
        GL.PushMatrix();

        GL.LoadOrtho();
        ClearZBuff.SetPass(0);
        GL.Begin(GL.QUADS);
        GL.TexCoord2(0f, 0f);
        GL.Vertex3(0, 0, 0);
        GL.TexCoord2(0f, 1f);
        GL.Vertex3(0, 1, 0);
        GL.TexCoord2(1f, 1f);
        GL.Vertex3(1, 1, 0);
        GL.TexCoord2(1f, 0f);
        GL.Vertex3(1, 0, 0);
        GL.End();

        GL.PopMatrix();
    }

    /// <summary>
    /// Returns the list position of the spawn. An unknown spawn also returns 0, which cannot be
    /// told apart from the first spawn.
    /// </summary>
    public int GetSpawnIndex(SpawnPoint Point)
    {
        int Index = 0;
        for(int i = 0; i < Spawns.Count; i ++)
        {
            if(Point == Spawns[i])
            {
                Index = i;
                break;
            }
        }
        return Index;
    }

    /// <summary>
    /// OnGUI shows the text only while the timer is between 1 and 5 seconds, so it appears after
    /// one second and stays for four.
    /// </summary>
    public void DrawMessage(string NewMessage)
    {
        SpawnMessage = NewMessage;
        SpawnMessageTimer = 0.0f;
    }

    /// <summary>
    /// Asking for the track already playing is ignored, so an ongoing fade is not restarted.
    /// Otherwise UpdateMusic fades the new track in and the others out over TransitionDuration.
    /// </summary>
    public void ChangeMusic(int NewMusic, float TransitionDuration)
    {
        if (CurrentMusic != NewMusic)
        {
            MusicTransition = 0.0f;
            MusicTransitionDuration = TransitionDuration;
            CurrentMusic = NewMusic;
        }
    }

    /// <summary>
    /// Restarting the transition makes the current track fade in or out over
    /// MusicTransitionDuration, instead of switching at once.
    /// </summary>
    public void SetEnableMusic(bool IsOn)
    {
        EnableMusic = IsOn;
        MusicTransition = 0.0f;
    }

    /// <summary>
    /// Passes the value straight to the exposed mixer parameter "MusicVolume", in that parameter's
    /// units.
    /// </summary>
    public void UpdateMusicVolume(float MusicVolume)
    {
        MusicMixer.SetFloat("MusicVolume", MusicVolume);
    }

    public void UpdateSfxVolume(float SfxVolume)
    {
        SfxMixer.SetFloat("SfxVolume", SfxVolume);
    }

    /// <summary>
    /// VolumeFactor ramps from 0 to 1 over the transition. For example, with a duration of 5 and
    /// 2.5 seconds elapsed it is 0.5: the current track plays at half its base volume, and any
    /// other playing track is capped at half of its base volume.
    /// </summary>
    void UpdateMusic()
    {
        if(MusicTransition < MusicTransitionDuration)
        {
            MusicTransition += Time.deltaTime;
        }

        float MusicFade = 1.0f;
        // MusicFade falls from 1 to 0 over the first 5 seconds of ExitFadeTimer, and only for the
        // Easter or ending exits. The normal ending keeps the music.
        bool NormalComplete = (!FinishGoToEnding && !FinishGoToEaster);
        if(FinishGame && !NormalComplete)
        {
            float FadeTime = 5.0f;
            MusicFade = Mathf.Clamp01(1 - (ExitFadeTimer / FadeTime));
        }

        float VolumeFactor = Mathf.Clamp01(MusicTransition / MusicTransitionDuration);
        for (int i = 0; i < MusicSources.Count; i++)
        {
            AudioSource Source = MusicSources[i];
            float Volume = MusicBaseVolumes[i];

            if(CurrentMusic == i && EnableMusic)
            {
                Source.volume = VolumeFactor * MusicFade * Volume;
                if(!Source.isPlaying)
                {
                    Source.Play();
                }
            }
            else if(Source.isPlaying)
            {
                // Taking the minimum keeps a track that is already quieter from jumping back up
                // when a new transition starts. A track that is not current stops once the fade is
                // nearly complete.
                Source.volume = Mathf.Min(Source.volume, (1.0f - VolumeFactor) * Volume) * MusicFade;
                if(VolumeFactor >= 0.99f)
                {
                    Source.Stop();
                }
            }
        }
    }
    
    /// <summary>
    /// The fallback to the first spawn is assigned before the finish and cinematic checks, so it
    /// happens even when the reset itself is refused.
    /// </summary>
    public void ManualReset()
    {
        if(CurrentSpawn == null && Spawns.Count > 0)
        {
            CurrentSpawn = Spawns[0];
        }

        if (FinishGame || Controler.IsInCine)
            return;

        Reset();
        PlayResetSound(true, false);
    }

    void Update()
    {
        UpdateMusic();

        // The first spawn happens in the first Update, not in Start. A saved index outside the
        // Spawns range is ignored, and the fallback to Spawns[0] needs at least one spawn in the
        // list.
        if (!HasBeenSpawn)
        {
            if(PlayerPrefs.HasKey("SpawnLocation"))
            {
                int SpawnIndex = PlayerPrefs.GetInt("SpawnLocation");
                if(SpawnIndex >= 0 && SpawnIndex < Spawns.Count)
                {
                    CurrentSpawn = Spawns[SpawnIndex];
                }
            }
            if(CurrentSpawn == null)
            {
                CurrentSpawn = Spawns[0];
            }
            // Passes the spawn's own message, which Reset would also use for an empty argument.
            Reset(CurrentSpawn.Message);

            HasBeenSpawn = true;
        }

        float OverlayTarget = 1.0f;
        float SpawnFadeDuration = 1.0f;
        float ExitFadeDuration = 5.0f;

        // The normal ending hands control to the controller at once, while the other two exits do
        // so only after the 5 second fade. Once the fade ends, the Easter exit sets the Easter01
        // key and loads scene 1 or scene 3 depending on IsEaster, the ending exit loads scene 4,
        // and the normal ending writes the chapter keys again on every later frame.
        if(FinishGame)
        {
            if(!FinishGoToEaster && !FinishGoToEnding)
                Controler.FinishGame = true;

            ExitFadeTimer += Time.deltaTime;
            if (ExitFadeTimer < ExitFadeDuration)
            {
                OverlayTarget *= Mathf.Clamp01(1.0f - (ExitFadeTimer / ExitFadeDuration));
            }
            else
            {
                Controler.FinishGame = true;

                OverlayTarget = 0.0f;

                if (FinishGoToEaster)
                {
                    if(IsEaster)
                    {
                        PlayerPrefs.SetInt("Easter01", 1);
                        SceneManager.LoadScene(1);
                    }
                    else
                    {
                        PlayerPrefs.SetInt("Easter01", 0);
                        SceneManager.LoadScene(3);
                    }
                }
                else if (FinishGoToEnding )
                {
                    SceneManager.LoadScene(4);
                }
                else
                {
                    PlayerPrefs.SetInt("LastCompletedChapter", 1);
                    PlayerPrefs.SetInt("MaxCompletedChapter", 1);
                }
            }
        }

        // Fades the scene in over one second from the level start, multiplying into any exit fade.
        if(SpawnFadeTimer < SpawnFadeDuration)
        {
            OverlayTarget *= Mathf.Clamp01(SpawnFadeTimer / SpawnFadeDuration);
            SpawnFadeTimer += Time.deltaTime;
        }

        Overlay.intensity = OverlayTarget * 3.0f - 3.0f;

        // The door is told to open on every frame while the flag holds, not just once.
        if (AllPuzzleComplete && FinalDoor != null)
        {
            FinalDoor.Open = true;
        }

        bool IsResetInput = CrossPlatformInputManager.GetButtonDown("Fire3");
        if (IsResetInput || Input.GetKeyDown(KeyCode.R))
        {
            ManualReset();
        }

        // Cheat keys. T moves to the next spawn with wrap-around, so with 3 spawns index 2 goes to
        // 0. T also saves that spawn's index and scene and resets the player. P clears all saves,
        // and O marks all four puzzles done. Both P and O recompute completion at once.
        if (EnableCheat)
        { 
            if (Input.GetKeyDown(KeyCode.T))
            {
                if(CurrentSpawn == null && Spawns.Count > 0)
                {
                    CurrentSpawn = Spawns[0];
                }
                if(CurrentSpawn != null && Spawns.Count > 0)
                {
                    int NewSpawnIndex = 0;
                    // If CurrentSpawn is not in the list, the spawn stays unchanged but index 0 is
                    // still saved.
                    for(int i = 0; i < Spawns.Count; i++)
                    {
                        if(Spawns[i] == CurrentSpawn)
                        {
                            NewSpawnIndex = (i + 1) % Spawns.Count;
                            CurrentSpawn = Spawns[NewSpawnIndex];
                            break;
                        }
                    }
                    
                    PlayerPrefs.SetInt("SpawnLocation", NewSpawnIndex);
                    if (CurrentSpawn != null)
                    {
                        PlayerPrefs.SetInt("SpawnScene", CurrentSpawn.SpawnScene);
                    }
                }
                Reset();
                PlayResetSound(true, false);
            }

            if ((Input.GetKeyDown(KeyCode.P)))
            {
                IntroMenu.ClearAllSaveString();
                Instance.UpdateAllPuzzleComplete();
            }

            if ((Input.GetKeyDown(KeyCode.O)))
            {
                PlayerPrefs.SetInt("Puz01", 1);
                PlayerPrefs.SetInt("Puz02", 1);
                PlayerPrefs.SetInt("Puz03", 1);
                PlayerPrefs.SetInt("Puz04", 1);
                Instance.UpdateAllPuzzleComplete();
            }
        }

        // WarningTimer only runs while at least one warning is active. OnGUI uses it to alternate
        // the two warning texts.
        if (WarningMessageCounter > 0)
        {
            WarningTimer += Time.deltaTime;
        }
        else
        {
            WarningTimer = 0.0f;
        }

        // Starts below zero after DrawEuclidMessage, which gives the delay before display. OnGUI
        // waits until it reaches zero.
        if(EuclidMessage)
        {
            EuclidMessageTimer += Time.deltaTime;
        }
    }

    /// <summary>
    /// A manual reset takes priority over a cube reset. Neither flag plays the kill sound.
    /// </summary>
    public void PlayResetSound(bool IsManual, bool IsCube)
    {
        Controler.GetAudioSource().PlayOneShot((IsManual ? ResetManualSound : (IsCube ? ResetCubeSound : ResetKillSound)));
    }

    /// <summary>
    /// Ignored during the finish and during cinematics. It moves the controller to the spawn and
    /// resets its pendulum to the new position. It drops any held cube and resets every registered
    /// dynamic object, skipping destroyed entries. Then it runs the spawn's own OnReset and shows
    /// the custom message, or the spawn's message when the custom one is empty.
    /// </summary>
    public void Reset(string CustomMessage = "")
    {
        if (FinishGame || Controler.IsInCine)
            return;

        if (CurrentSpawn != null)
        {
            Controler.transform.position = CurrentSpawn.transform.position;
            Controler.SetRotate(CurrentSpawn.transform.rotation);
            Controler.Pendulum = Controler.transform.position;
            Controler.DropCube();
            foreach (DuplicateObj dyn in Dynamics)
            {
                if(dyn != null)
                    dyn.Reset();
            }


            CurrentSpawn.OnReset();

            DrawMessage(CustomMessage.Length > 0 ? CustomMessage : CurrentSpawn.Message);
        }
    }



    /// <summary>
    /// Finds portals within 2 units of the controller (squared distance under 4) and keeps their
    /// InsideRangeTimer alive. The last portal in range in list order becomes PortalNearCamera.
    /// Once the camera is more than 0.01 past a portal's plane on its local x axis, the player is
    /// carried to the target portal. A non-teleporting portal instead only records the pose at
    /// which the camera should be drawn.
    /// </summary>
    void CheckTeleport()
    {
        Quaternion HalfTurn = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        PortalNearCamera = null;

        //Teleport Camera

        PortalDontRealyTeleport = false;

        Vector3 p = Controler.transform.position;
        for (int i = 0; i < Portals.Count; i++)
        {
            PortalLocation CurPortal = Portals[i];
            Transform SourcePortalLocation = CurPortal.GetLocation();
            Vector3 PortalPos = SourcePortalLocation.position;

            if (Vector3.SqrMagnitude(PortalPos - p) < (2.0 * 2.0))
            {
                PortalNearCamera = CurPortal;
                CurPortal.InsideRangeTimer = 0.1f;
                Transform TargetPortalLocation = CurPortal.TargetPortal.GetLocation();

                PortalDontRealyTeleport = CurPortal.DontRealyTeleport;

                if(PortalDontRealyTeleport)
                {
                    PreTeleportLocation = p;
                    PreTeleportRotation = Quaternion.identity;
                }

                // The crossing test uses the camera position, while the mapping uses the
                // controller position p. A local offset such as (0.05, 1.7, 0.3) at the source is
                // turned half around Y to (-0.05, 1.7, -0.3) and then placed in the target frame.
                // The rotation is changed by target * halfturn * inverse(source).
                if (CurPortal.transform.InverseTransformPoint(base.transform.position).x > 0.01)
                {
                    Vector3 RelPos = SourcePortalLocation.InverseTransformPoint(p);
                    Vector3 InvRelPos = HalfTurn * RelPos;
                    Quaternion RelRot = TargetPortalLocation.rotation * HalfTurn * Quaternion.Inverse(SourcePortalLocation.rotation);
                    Vector3 InvAbsPos = TargetPortalLocation.TransformPoint(InvRelPos);
                
                    if(PortalDontRealyTeleport)
                    {
                        PreTeleportLocation = InvAbsPos;
                        PreTeleportRotation = RelRot;
                    }
                    else
                    {
                        Controler.ForceRotate(RelRot);

                        Controler.Body.position = InvAbsPos;

                        // The pendulum point goes through the same mapping as the body, so it
                        // keeps its offset from the player after the jump.
                        Controler.Pendulum = TargetPortalLocation.TransformPoint(HalfTurn * SourcePortalLocation.InverseTransformPoint(Controler.Pendulum));
                    }
                    // After a crossing the nearest portal becomes the exit, so duplicates are then
                    // mirrored back toward the side the player came from.
                    PortalNearCamera = CurPortal.TargetPortal;
                }
            }
        }
        LastCameraLocation = base.transform.position;
    }


    /// <summary>
    /// An object whose original has crossed its portal's plane, and is not the cube in hand, is
    /// moved to the far side. Its duplicate first takes the old pose, so nothing pops visibly on
    /// the near side. Gravity direction and rigidbody velocity are turned by the same rotation, so
    /// motion continues through the portal. The loop assumes each such object also has a Rigidbody.
    /// </summary>
    void TeleportDuplicates()
    {
        Quaternion HalfTurn = Quaternion.Euler(0.0f, 180.0f, 0.0f);

        foreach (PortalDuplicate Link in Duplicates)
        {
            Transform SourcePortalLocation = Link.NearestPortal.GetLocation();
            Transform TargetPortalLocation = Link.NearestPortal.TargetPortal.GetLocation();

            //Check inside
            if (Link.NearestPortal.transform.InverseTransformPoint(Link.Original.position).x > 0.01 && Link.Original != Controler.CubeInHand)
            {
                Link.Duplicated.position = Link.Original.position;
                Link.Duplicated.rotation = Link.Original.rotation;
                Vector3 RelPos = SourcePortalLocation.InverseTransformPoint(Link.Original.position);
                Vector3 InvRelPos = HalfTurn * RelPos;
                Link.Original.position = TargetPortalLocation.TransformPoint(InvRelPos);

                Quaternion RelRot = TargetPortalLocation.rotation * HalfTurn * Quaternion.Inverse(SourcePortalLocation.rotation);
                Link.Original.rotation = RelRot * Link.Original.rotation;

                DuplicateObj DDynamic = Link.Original.GetComponent<DuplicateObj>();
                if (DDynamic)
                {
                    DDynamic.GravityVector = (RelRot * DDynamic.GravityVector);
                    Rigidbody RigBod = DDynamic.GetComponent<Rigidbody>();
                    RigBod.velocity = RelRot * RigBod.velocity;
                }
            }
        }

        // Runs for every registered dynamic object, whether or not it teleported this step. Unlike
        // Reset, there is no null check here.
        foreach (DuplicateObj dyn in Dynamics)
        {
            dyn.UpdateGravity();
        }
    }

    /// <summary>
    /// Order matters. The controller moves first so the crossing test sees the new position, and
    /// the player is carried before the loose objects.
    /// </summary>
    void FixedUpdate ()
    {
        Controler.UpdatePhysicPass();
        CheckTeleport();
        TeleportDuplicates();
    }

    private void LateUpdate()
    {
    }


    /// <summary>
    /// Returns the sign of the value as -1, 0 or 1. CalculateObliqueMatrix uses it to pick the
    /// frustum corner opposite the clip plane.
    /// </summary>
    private static float Sgn(float a)
    {
        if (a > 0.0f) return 1.0f;
        if (a < 0.0f) return -1.0f;
        return 0.0f;
    }
    /// <summary>
    /// Turns a world-space plane given by point and normal into camera space as (normal, d) with d
    /// = -dot(point, normal). The point is first pushed m_ClipPlaneOffset along the normal, which
    /// is 0.3 by default. sideSign flips which half-space counts as in front.
    /// </summary>
    Vector4 CameraSpacePlane(Matrix4x4 m, Vector3 pos, Vector3 normal, float sideSign)
    {
        Vector3 offsetPos = pos + normal *  m_ClipPlaneOffset;
        Vector3 cpos = m.MultiplyPoint(offsetPos);
        Vector3 cnormal = m.MultiplyVector(normal).normalized * sideSign;
        return new Vector4(cnormal.x, cnormal.y, cnormal.z, -Vector3.Dot(cpos, cnormal));
    }

    /// <summary>
    /// Rewrites the projection's third row so that its near plane becomes clipPlane. q is the
    /// clip-space corner of the frustum opposite the plane, mapped back into camera space. Scaling
    /// the plane by 2 / dot(plane, q) keeps that corner on the far plane. The single-index accessor
    /// is column-major, so indices 2, 6, 10 and 14 form the third row and 3, 7, 11 and 15 the
    /// fourth.
    /// </summary>
    static void CalculateObliqueMatrix(ref Matrix4x4 projection, Vector4 clipPlane)
    {
        Vector4 q = projection.inverse * new Vector4(
            Sgn(clipPlane.x),
            Sgn(clipPlane.y),
            1.0f,
            1.0f
        );
        Vector4 c = clipPlane * (2.0F / (Vector4.Dot(clipPlane, q)));
        // third row = clip plane - fourth row
        projection[2] = c.x - projection[3];
        projection[6] = c.y - projection[7];
        projection[10] = c.z - projection[11];
        projection[14] = c.w - projection[15];
    }
    
    /// <summary>
    /// Projects the portal's four corners to a screen rectangle in pixels. The corners lie at x =
    /// 0.3, heights 0 to 3.5 and widths -1 to 1 in portal space. They pass through CurCam's view
    /// matrix and ThisCam's projection. Corners behind the camera are clipped, then the points are
    /// divided by w and mapped to pixels with y counted from the top. The returned z is the
    /// clip-space z, and callers treat max.z &gt; 0 as "partly in front".
    /// </summary>
    Bounds GetPortalBounds(PortalLocation Cur, Camera CurCam, bool Display)
    {
        List<Vector3> PortalPoints = new List<Vector3>();
        PortalPoints.Add(new Vector3(0.3f, 0.0f, -1.0f));
        PortalPoints.Add(new Vector3(0.3f, 0.0f, 1.0f));
        PortalPoints.Add(new Vector3(0.3f, 3.5f, 1.0f));
        PortalPoints.Add(new Vector3(0.3f, 3.5f, -1.0f));

        List<Vector4> WorldPoints = new List<Vector4>();

        for (int i = 0; i < PortalPoints.Count; i++)
        {
            Vector3 Pt = Cur.transform.TransformPoint(PortalPoints[i]);
            Vector3 CamLoc = CurCam.worldToCameraMatrix.MultiplyPoint(Pt);
            Vector4 Proj = ThisCam.projectionMatrix * new Vector4(CamLoc.x, CamLoc.y, CamLoc.z, 1.0f);
            WorldPoints.Add(Proj);
        }

        float ClipDist = 0.00f;

        List<Vector4> CorrectedWorldPoints = new List<Vector4>();

        for (int i = 0; i < PortalPoints.Count; i++)
        {
            Vector4 Cr = WorldPoints[i];
            // The w clamp avoids division by a near-zero value later. A small negative w also
            // becomes +0.01.
            if (Mathf.Abs(Cr.w) < 0.01f)
                Cr.w = 0.01f;
            if (Cr.z > ClipDist)
            {
                CorrectedWorldPoints.Add(Cr);
            }
            else
            {
                // A corner with clip z at or below zero is replaced by the crossing points on its
                // two edges toward neighbours that are in front. For example, a neighbour at z = 2
                // and this corner at z = -2 give t = 0.5, the midpoint. A corner whose neighbours
                // are both behind adds nothing.
                Vector4 Pr = WorldPoints[(i - 1 + PortalPoints.Count) % PortalPoints.Count];
                Vector4 Su = WorldPoints[(i + 1) % PortalPoints.Count];
                if (Pr.z > ClipDist)
                {
                    float t = Pr.z / (Pr.z - Cr.z);
                    Vector4 A = Vector4.Lerp(Pr, Cr, t);
                    CorrectedWorldPoints.Add(A);
                }
                if (Su.z > ClipDist)
                {
                    float t = Su.z / (Su.z - Cr.z);
                    Vector4 A = Vector4.Lerp(Su, Cr, t);
                    CorrectedWorldPoints.Add(A);
                }
            }
        }
        // If every corner is behind, no point is added and a zero Bounds is returned. Its max.z of
        // 0 makes RecursiveDisplayPortal skip the portal.
        Bounds ScreenBounds = new Bounds();

        bool FirstStep = false;
        foreach (Vector4 CC in CorrectedWorldPoints)
        {
            Vector3 CC2 = new Vector3();
            Vector4 FinalCorrect = CC;
            FinalCorrect.x /= (CC.w);
            FinalCorrect.y /= (CC.w);

            CC2.x = (FinalCorrect.x * 0.5f + 0.5f) * CurCam.pixelWidth;
            CC2.y = (FinalCorrect.y * 0.5f + 0.5f) * CurCam.pixelHeight;
            CC2.z = FinalCorrect.z;

            // Flips y so that 0 is the top row. RecursiveDisplayPortal and the debug GUI boxes use
            // this layout.
            CC2.y = CurCam.pixelHeight - CC2.y;

            if (FirstStep)
                ScreenBounds.Encapsulate(CC2);
            else
            {
                ScreenBounds.SetMinMax(CC2, CC2);
                FirstStep = true;
            }
        }

        return ScreenBounds;
    }


    /// <summary>
    /// Draws the portal's mask quad, the unit square at local x = -1, with the given model-view
    /// matrix and projection. GetGPUProjectionMatrix with false adapts the projection to the
    /// platform for drawing into the screen, not into a render texture. Push and Pop restore the GL
    /// matrices afterwards.
    /// </summary>
    void DrawPortalPlane(Matrix4x4 LocalToCamera, Matrix4x4 Projection, Material Mat)
    {
        // Draw quad in pre-transform space
        GL.PushMatrix();
        GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(Projection, false));
        GL.modelview = LocalToCamera;

        Mat.SetPass(0);
        GL.Begin(GL.QUADS);
        GL.TexCoord2(0f, 0f);
        GL.Vertex3(-1.0f, -0.5f, -0.5f);
        GL.TexCoord2(0f, 1f);
        GL.Vertex3(-1.0f, 0.5f, -0.5f);
        GL.TexCoord2(1f, 1f);
        GL.Vertex3(-1.0f, 0.5f, 0.5f);
        GL.TexCoord2(1f, 0f);
        GL.Vertex3(-1.0f, -0.5f, 0.5f);
        GL.End();
        GL.PopMatrix();
    }


    /// <summary>
    /// Builds and draws one level of the portal tree. It first gathers every portal visible from
    /// this node's viewpoint inside the parent's screen rectangle. Then, for each one, it marks the
    /// stencil, recurses so deeper views are drawn first, renders OtherCam from the mapped
    /// viewpoint with an oblique near plane, and unmarks the stencil. ParentProjection is the
    /// projection the mask quads are drawn with at this level.
    /// </summary>
    void RecursiveDisplayPortal(PortalNode CurNode, Matrix4x4 ParentProjection, int Depth)
    {
        TotalVisiblePortals++;
        // After every 50 node visits the cap is halved for the rest of the frame, so 10 becomes 5
        // and then 2. This bounds the work when many portals see each other.
        if(TotalVisiblePortals > 50)
        {
            TotalVisiblePortals = 0;
            CurrentMaxPortalRecursion /= 2;
        }
        List<PortalNode> NextCondidates = new List<PortalNode>();

        if (Depth < CurrentMaxPortalRecursion)
        {
            foreach (PortalLocation Cur in Portals)
            {
                OtherCam.transform.position = CurNode.CameraPosition;
                OtherCam.transform.rotation = CurNode.CameraRotation;
                Transform SourcePortalLocation = Cur.GetLocation();
                Transform TargetPortalLocation = Cur.TargetPortal.GetLocation();

                Vector3 Delta = SourcePortalLocation.position - CurNode.CameraPosition;
                Vector3 LocalRight = SourcePortalLocation.right;
                float CurDistance = Delta.magnitude;
                float CurPerPortalDistance = Cur.UsePerPortalDistance ? Cur.PerPortalDistance : MaxPortalViewDistance;

                if (CurDistance < CurPerPortalDistance)
                {
                    // Beyond 2 units a portal is accepted even when slightly edge-on (dot above
                    // -0.02). Closer, EpsyPortal applies. At the root, a portal within 0.5 units
                    // is always kept, so it does not vanish while the camera passes through it.
                    float Epsy = (CurDistance < 2.0f) ? EpsyPortal : -0.02f;

                    bool CamClose = Depth == 0 && CurDistance < 0.5f;

                    if (CamClose || Vector3.Dot(Delta.normalized, LocalRight) > Epsy)
                    {

                        bool ParentPortalSkipCull = false;
                        if (CurNode != null && CurNode.Location != null)
                        {
                            // Skips a portal when the exit portal the parent view looks out of
                            // lies on its positive x side. Such portals are culled without
                            // projecting their bounds.
                            Vector3 LocLoc = CurNode.Location.TargetPortal.transform.position - SourcePortalLocation.position;
                            if (Vector3.Dot(LocLoc, SourcePortalLocation.right) > 0.0f)
                                ParentPortalSkipCull = true;
                        }

                        if (!ParentPortalSkipCull)
                        {
                            Bounds Screen = GetPortalBounds(Cur, OtherCam, false);
                            if (Screen.max.z > 0)
                            {
                                Bounds ScreenI = new Bounds();
                                // Intersects the portal's rectangle with the parent's. Disjoint
                                // rectangles give min above max and negative extents. The checks
                                // below then require the overlap to be more than 2 pixels wide and
                                // tall.
                                ScreenI.SetMinMax(Vector3.Max(CurNode.ScreenBounds.min, Screen.min), Vector3.Min(CurNode.ScreenBounds.max, Screen.max));

                                if (ScreenI.extents.x > 1.0f)
                                    if (ScreenI.extents.y > 1.0f)
                                    {
                                        PortalNode Next = new PortalNode(Cur);
                                        // Every accepted node takes a fresh counter value,
                                        // whatever its depth.
                                        Next.StencilMask = GlobalStencilCounter++;
                                        Next.ScreenBounds = ScreenI;

                                        Transform PL = Cur.GetLocation();
                                        Transform TL = Cur.TargetPortal.GetLocation();
                                        Vector3 RelPos = PL.InverseTransformPoint(CurNode.CameraPosition);
                                        Quaternion HalfTurn = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                                        Vector3 InvRelPos = HalfTurn * RelPos;
                                        Vector3 InvAbsPos = TL.TransformPoint(InvRelPos);

                                        // The child viewpoint is the parent's camera mapped
                                        // through the portal with the same half-turn transform
                                        // used for teleporting, so the view through the portal
                                        // lines up with the world behind the exit.
                                        Next.CameraPosition = InvAbsPos;
                                        Next.CameraRotation = TL.rotation * HalfTurn * Quaternion.Inverse(PL.rotation)
                                            * CurNode.CameraRotation;

                                        NextCondidates.Add(Next);
                                        CurNode.Childs.Add(Next);
                                    }
                            }
                        }
                    }
                }
            }
        }
        
        foreach (PortalNode Winner in NextCondidates)
        {
            PortalLocation Cur = Winner.Location;
            OtherCam.transform.position = CurNode.CameraPosition;
            OtherCam.transform.rotation = CurNode.CameraRotation;

            //IncrMask
            Matrix4x4 PortalLocal = Cur.PortalMask.transform.localToWorldMatrix;
            Matrix4x4 M = OtherCam.worldToCameraMatrix;
            Matrix4x4 MaskMatrix = M * PortalLocal;

            // Raises the stencil where this portal's quad is seen from the parent level, with
            // _StencilVal = Depth. Only that area then receives the nested view.
            PortalMaskIncr.SetInt(IDStencilVal, Depth);

            DrawPortalPlane(MaskMatrix, ParentProjection, PortalMaskIncr);


            //FIRST STEP
            OtherCam.transform.position = Winner.CameraPosition;
            OtherCam.transform.rotation = Winner.CameraRotation;

            Transform TargetPortalLocation = Winner.Location.TargetPortal.GetLocation();
            // Clips along the exit portal's local -x direction. Geometry between the virtual
            // camera and the exit portal is therefore cut away instead of covering the view.
            Vector4 ClipPlane = CameraSpacePlane(OtherCam.worldToCameraMatrix, TargetPortalLocation.position, TargetPortalLocation.TransformDirection(Vector3.left), 1.0f);
            Matrix4x4 NewProjection = ThisCam.projectionMatrix;
            NewProjection = ThisCam.CalculateObliqueMatrix(ClipPlane);

            // Recursing before this view renders draws deeper portals first. The recursion moves
            // OtherCam, which is why its pose is set again just below.
            RecursiveDisplayPortal(Winner, NewProjection, Depth + 1);


            OtherCam.transform.position = Winner.CameraPosition;
            OtherCam.transform.rotation = Winner.CameraRotation;
            OtherCam.projectionMatrix = NewProjection;
            // The render and every portal mask material use stencil value Depth + 1, so surfaces
            // seen in this view show the deeper views drawn into that stencil level.
            OtherPortalCam.StencilValue = Depth + 1;
            OtherPortalCam.CustomPreRender(true);
            for (int i = 0; i < Portals.Count; i++)
            {
                PortalLocation P = Portals[i];
                P.MaskMat.shader = PortalDisplay2Shader;
                P.MaskMat.SetInt(IDStencilVal, Depth + 1);
            }

            if (UseRectScissor)
            {
                Vector3 TL = Winner.ScreenBounds.min;
                // Converts the pixel bounds, which count y from the top, to a normalized viewport
                // rect, which counts y from the bottom, and renders only inside it. Scale * Bias
                // then stretches the projection so the sub-rect shows exactly what the full
                // viewport would there. For x = 0.25 and width 0.5, the old NDC -0.5..0.5 becomes
                // -1..1.
                Rect Rct = new Rect(new Vector2(TL.x / Screen.width, 1 - (Winner.ScreenBounds.max.y / Screen.height)),
                    new Vector2(Winner.ScreenBounds.size.x / Screen.width, Winner.ScreenBounds.size.y / Screen.height));

                OtherCam.rect = Rct;

                float WidthRatio = 1.0f / Rct.width;
                float HeightRatio = 1.0f / Rct.height;

                Matrix4x4 Scale = Matrix4x4.TRS(new Vector3(-(Rct.x) * 2.0f * WidthRatio, -(Rct.y) * 2.0f * HeightRatio, 0.0f), Quaternion.identity,
                    Vector3.one);
                Matrix4x4 Bias = Matrix4x4.TRS(new Vector3(WidthRatio - 1.0f, HeightRatio - 1.0f, 0.0f), Quaternion.identity, new Vector3(WidthRatio, HeightRatio, 1.0f));

                OtherCam.projectionMatrix = Scale * Bias * NewProjection;
            }
            OtherCam.Render();
            // The rect is restored before CustomPostRender and the next sibling, which set their
            // own state.
            OtherCam.rect = new Rect(0f, 0f, 1f, 1f);
            OtherPortalCam.CustomPostRender();

            //DecrMask
            PortalMaskDec.SetInt(IDStencilVal, Depth + 1);


            // Lowers the stencil over the same quad and projection as the increment, with
            // _StencilVal = Depth + 1, so sibling portals at this level start from a clean mask.
            DrawPortalPlane(MaskMatrix, ParentProjection, PortalMaskDec);
        }
    }

    /// <summary>
    /// Called from OnPreCull, so every duplicate is posed right before the camera renders, after
    /// the controller's BeforeRenderingUpdate. Each listed duplicate is mirrored through its own
    /// nearest portal. The cube in hand and the character are mirrored through the portal nearest
    /// the camera instead. Their copies are hidden when no portal is in range.
    /// </summary>
    void UpdateDuplicates()
    {
        Controler.BeforeRenderingUpdate();
        Quaternion HalfTurn = Quaternion.Euler(0.0f, 180.0f, 0.0f);
        foreach (PortalDuplicate Link in Duplicates)
        {
            if (Link.Original == Controler.CubeInHand)
                continue;
            Transform SourcePortalLocation = Link.NearestPortal.GetLocation();
            Transform TargetPortalLocation = Link.NearestPortal.TargetPortal.GetLocation();

            Vector3 RelPos = SourcePortalLocation.InverseTransformPoint(Link.Original.position);
            Vector3 InvRelPos = HalfTurn * RelPos;
            Link.Duplicated.position = TargetPortalLocation.TransformPoint(InvRelPos);

            Quaternion RelRot = TargetPortalLocation.rotation * HalfTurn * Quaternion.Inverse(SourcePortalLocation.rotation);
            Link.Duplicated.rotation = RelRot * Link.Original.rotation;
        }
        if (Controler.CubeInHand != null)
        {
            DuplicateObj DD = Controler.CubeInHand.gameObject.GetComponent<DuplicateObj>();
            if (DD != null)
            {
                Transform DuplicatedCube = DD.GetDuplicated();
                if (DuplicatedCube)
                {
                    if (PortalNearCamera == null)
                    {
                        DuplicatedCube.gameObject.SetActive(false);
                    }
                    else
                    {
                        DuplicatedCube.gameObject.SetActive(true);
                        Transform SourcePortalLocation = PortalNearCamera.GetLocation();
                        Transform TargetPortalLocation = PortalNearCamera.TargetPortal.GetLocation();

                        Vector3 RelPos = SourcePortalLocation.InverseTransformPoint(DD.transform.position);
                        Vector3 InvRelPos = HalfTurn * RelPos;
                        DuplicatedCube.position = TargetPortalLocation.TransformPoint(InvRelPos);

                        Quaternion RelRot = TargetPortalLocation.rotation * HalfTurn * Quaternion.Inverse(SourcePortalLocation.rotation);
                        DuplicatedCube.rotation = RelRot * DD.transform.rotation;
                    }
                }
            }
        }
        // The pendulum point is sent to the character material in the character's local space,
        // with w = 1, on every frame while the character is active.
        if(Charac != null && Charac.gameObject.activeSelf && CharacDuplicate != null)
        {
            Vector3 RelPos = Charac.InverseTransformPoint(Controler.Pendulum);
            CharacterMaterial.SetVector("_Pendulum", new Vector4(RelPos.x, RelPos.y, RelPos.z, 1.0f));

            if (PortalNearCamera == null)
            {
                CharacDuplicate.gameObject.SetActive(false);
            }
            else
            {
                CharacDuplicate.gameObject.SetActive(true);
                Transform SourcePortalLocation = PortalNearCamera.GetLocation();
                Transform TargetPortalLocation = PortalNearCamera.TargetPortal.GetLocation();

                // For a non-teleporting portal the camera itself is moved in OnPreCull, so the
                // duplicate just copies the character's pose instead of being mirrored.
                if (PortalDontRealyTeleport)
                {
                    CharacDuplicate.position = Charac.position;
                    CharacDuplicate.rotation = Charac.rotation;
                }
                else
                {
                    Vector3 RelPos2 = SourcePortalLocation.InverseTransformPoint(Charac.position);
                    Vector3 InvRelPos = HalfTurn * RelPos2;
                    CharacDuplicate.position = TargetPortalLocation.TransformPoint(InvRelPos);

                    Quaternion RelRot = TargetPortalLocation.rotation * HalfTurn * Quaternion.Inverse(SourcePortalLocation.rotation);
                    CharacDuplicate.rotation = RelRot * Charac.rotation;
                }
            }
        }
    }

    /// <summary>
    /// Clears colour and depth to black, then draws the whole portal tree before this camera's own
    /// pass. The root node covers the full pixel area: centred at half size, with full size. The
    /// stencil counter and recursion cap are reset for the frame. Afterwards the stencil value
    /// returns to 0, the tree is kept for the debug overlay, and every mask material switches to
    /// PortalDisplayShader for the main pass.
    /// </summary>
    void RenderPortals()
    {
        GL.Clear(true, true, Color.black);
        for (int i = 0; i < Portals.Count; i++)
        {
            PortalLocation P = Portals[i];
            P.MaskMat.shader = PortalDisplay2Shader;
            P.MaskMat.SetInt(IDStencilVal, 0);
        }
        PortalNode Root = new PortalNode(null);
        Root.StencilMask = 0;
        Root.CameraPosition = base.transform.position;
        Root.CameraRotation = base.transform.rotation;
        Vector3 Size = new Vector3(ThisCam.pixelWidth, ThisCam.pixelHeight, 1.0f);
        Root.ScreenBounds = new Bounds(Size / 2.0f, Size);

        GlobalStencilCounter = 1;

        OtherCam.rect = ThisCam.rect;
        HalfScreen = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, 1.0f);
        TotalVisiblePortals = 0;

        ResetPortalRecursion();
        RecursiveDisplayPortal(Root, ThisCam.projectionMatrix, 0);

        OtherPortalCam.StencilValue = 0;
        OtherPortalCam.CustomPreRender(true);
        LastDrawnRoot = Root;

        for (int i = 0; i < Portals.Count; i++)
        {
            PortalLocation P = Portals[i];
            P.MaskMat.shader = PortalDisplayShader;
            P.MaskMat.SetInt(IDStencilVal, 0);
        }
    }

    /// <summary>
    /// Set by CheckTeleport on each call. Read by OnPreCull, UpdateDuplicates and OnPostRender to
    /// choose between really moving the player and only drawing the camera from the mapped pose.
    /// </summary>
    bool PortalDontRealyTeleport = false;

    /// <summary>
    /// The pose the camera is drawn from near a non-teleporting portal. Before the crossing it is
    /// the controller's position with an identity rotation.
    /// </summary>
    Vector3 PreTeleportLocation = Vector3.zero;
    Quaternion PreTeleportRotation = Quaternion.identity;


    float MusicTransitionDuration = 1.0f;

    private bool EnableMusic = true;

    /// <summary>
    /// Near a non-teleporting portal, the camera's real pose is saved and CheckTeleport runs again
    /// with the current camera. The camera then moves to the mapped pose for this frame only, and
    /// OnPostRender puts it back. Duplicates are posed afterwards, so they match the camera used
    /// for rendering.
    /// </summary>
    private void OnPreCull()
    {
        if(PortalDontRealyTeleport)
        {
            SaveLocation = base.transform.position;
            SaveRotation = base.transform.rotation;
            CheckTeleport();

            base.transform.position = PreTeleportLocation;
            base.transform.rotation = PreTeleportRotation * base.transform.rotation;
        }

        UpdateDuplicates();
    }

    /// <summary>
    /// Portal recursion depth for quality levels 0, 1 and 2.
    /// </summary>
    int[] QualityRecursions = {4,6,10};

    /// <summary>
    /// Draws all nested portal views before this camera renders its own scene.
    /// </summary>
    void OnPreRender()
    {
        RenderPortals();
    }

    Vector3 SaveLocation = Vector3.zero;
    Quaternion SaveRotation = Quaternion.identity;
    /// <summary>
    /// Clears only depth, keeping the colour already drawn, and restores the camera pose that
    /// OnPreCull may have moved.
    /// </summary>
    void OnPostRender()
    {
        GL.Clear(true, false, Color.black);
        if (PortalDontRealyTeleport)
        {
            base.transform.position = SaveLocation;
            base.transform.rotation = SaveRotation;
        }
    }

    /// <summary>
    /// Modes 2 and above use the blank mask texture and lower modes the stroke texture. The texture
    /// is only set when this is called. OnRenderImage reads the mode every frame for the mask size
    /// and the offsets.
    /// </summary>
    public void UpdatePostProcessMode()
    {
        if (PostProcessMode >= 2)
        {
            FinalPost.SetTexture("_MaskTex", BlankTexture);
        }
        else
        {
            FinalPost.SetTexture("_MaskTex", StrokeTexture);
        }
    }
    /// <summary>
    /// With post-processing off the image is copied unchanged. Otherwise stroke modes use a mask
    /// size of 3.5 (5 in Easter mode), and the others use screen height / 64, so 1080 lines give
    /// 16.875.
    /// </summary>
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!DrawPostProcess)
        {
            Graphics.Blit(source, destination);
            return;
        }
        bool WantStroke = PostProcessMode < 2;
        float MaskSize = WantStroke ? 3.5f : (Screen.height / 64.0f);

        if(IsEaster)
        {
            MaskSize = WantStroke ? 5.0f : (Screen.height / 64.0f);
        }


        // Only even modes refresh the offsets, once every VisTime1 seconds. Each pair of channels
        // changes independently with probability 1 - VisTime2, so 0.8 with the defaults. Odd modes
        // keep the last offsets.
        if (Time.timeSinceLevelLoad > OffsetTimer && (PostProcessMode % 2) == 0)
        {
            OffsetTimer = Time.timeSinceLevelLoad + VisTime1;

            float UpdateFactor = VisTime2;

            if (UnityEngine.Random.value > UpdateFactor)
            {
                LastOffsets1.r = UnityEngine.Random.value;
                LastOffsets1.g = UnityEngine.Random.value;
            }
            if (UnityEngine.Random.value > UpdateFactor)
            {
                LastOffsets1.b = UnityEngine.Random.value;
                LastOffsets1.a = UnityEngine.Random.value;
            }
            if (UnityEngine.Random.value > UpdateFactor)
            {
                LastOffsets2.r = UnityEngine.Random.value;
                LastOffsets2.g = UnityEngine.Random.value;
            }
            if (UnityEngine.Random.value > UpdateFactor)
            {
                LastOffsets2.b = UnityEngine.Random.value;
                LastOffsets2.a = UnityEngine.Random.value;
            }
        }

        FinalPost.SetColor("_Off1", LastOffsets1);
        FinalPost.SetColor("_Off2", LastOffsets2);

        FinalPost.SetFloat("_maskSize", MaskSize);

        Graphics.Blit(source, destination, FinalPost);

    }

    /// <summary>
    /// Counts the nodes of a drawn portal tree, root included. A root with two children that each
    /// have one child gives 5. With Display set, each non-root node whose bounds are at least 2
    /// pixels wide and tall gets a labelled GUI box. The bounds already count y from the top, as
    /// GUI does.
    /// </summary>
    int RecursiveDisplayPortalsScreenBounds(Camera CurCam, PortalNode CurNode, bool Display)
    {
        PortalLocation Cur = CurNode.Location;
        if (Cur != null)
        {
            if (Display)
            {
                Bounds Screen = CurNode.ScreenBounds;
                if (Screen.extents.x >= 1.0f)
                    if (Screen.extents.y >= 1.0f)
                    {
                        Rect Bo = new Rect(Screen.center.x - Screen.extents.x, Screen.center.y - Screen.extents.y, Screen.extents.x * 2.0f, Screen.extents.y * 2.0f);
                        GUI.Box(Bo, Cur.name);
                    }
            }
        }

        int Res = 1;
        foreach (PortalNode Neigh in CurNode.Childs)
        {
            Res += RecursiveDisplayPortalsScreenBounds(CurCam, Neigh, Display);
        }
        return Res;
    }

    PortalNode LastDrawnRoot;
    /// <summary>
    /// Uses the tree kept by the last RenderPortals and shows its node count in a box below the
    /// screen centre.
    /// </summary>
    void DisplayPortalsScreenBounds(Camera CurCam, bool Display)
    {
        if (LastDrawnRoot != null)
        {
            int Cpt = RecursiveDisplayPortalsScreenBounds(CurCam, LastDrawnRoot, Display);
            GUI.skin.font = TextFont;
            GUIStyle Style = GUI.skin.GetStyle("Label");
            Style.fontSize = 20;
            Style.alignment = TextAnchor.MiddleCenter;
            Style.normal.textColor = Color.white;
            Rect ZoneRect = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.75f + 30, 400, 100);
            GUI.Box(ZoneRect, string.Empty);
            GUI.Label(ZoneRect, "" + Cpt);
        }
    }

    /// <summary>
    /// A negative timer delays the display. With DelayBeforeDisplay = 2, Update brings the timer to
    /// zero after two seconds and OnGUI starts the text. The mumble sound plays once, when display
    /// begins.
    /// </summary>
    public void DrawEuclidMessage(string NewMessage, float DelayBeforeDisplay, float DelayAfterDisplay = 3, bool WantSound = true)
    {
        EuclidMessage = true;
        EuclidMessageTimer = -DelayBeforeDisplay;
        EuclidMessageHideDelay = DelayAfterDisplay;
        EuclidMessageText = NewMessage;
        EuclidMessageWantSound = WantSound;
    }

    /// <summary>
    /// Keeps a saved counter per step index, so each call shows the next line of the chosen list.
    /// Index 1 uses the second list, index 2 the third, and any other value the first. For example,
    /// step 1 with a saved count of 1 shows the second list's entry 1 and saves 2. Past the end of
    /// a list nothing is shown, but the counter keeps growing.
    /// </summary>
    public void DrawEuclidMessagePuzzle(int StepIndex, float DelayBeforeDisplay)
    {
        int CountStep = 0;
        string PlayerPrefStepName = "EuclidPuzzleMess_" + StepIndex;
                                    
        if(PlayerPrefs.HasKey(PlayerPrefStepName))
        {
            CountStep = PlayerPrefs.GetInt(PlayerPrefStepName);
        }

        List<string> CurEuclidData = EuclidFirst;
        if (StepIndex == 1)
            CurEuclidData = EuclidSecond;
        if (StepIndex == 2)
            CurEuclidData = EuclidThird;

        if (CountStep < CurEuclidData.Count)
            DrawEuclidMessage(CurEuclidData[CountStep], DelayBeforeDisplay);

        CountStep++;
        PlayerPrefs.SetInt(PlayerPrefStepName, CountStep);
    }
    /// <summary>
    /// Every block shares one Label style and changes its size, colour and font, so each block sets
    /// what it needs before drawing. The style changes persist on the skin across frames.
    /// </summary>
    private void OnGUI()
    {
        GUI.skin = MySkin;

        GUI.skin.font = TextFont;
        GUIStyle Style = GUI.skin.GetStyle("Label");
        Style.fontSize = 30;
        Style.alignment = TextAnchor.MiddleCenter;

        // Three seconds into the exit fade the normal ending switches to track 0 over 5 seconds.
        // After 5 seconds the credits start scrolling up 40 pixels per second.
        if (FinishGame && ExitFadeTimer > 3)
        {
            bool NormalEnd = !(FinishGoToEnding || FinishGoToEaster);
            if(NormalEnd)
            {
                if(CurrentMusic != 0)
                {
                    ChangeMusic(0, 5);
                }

                if(ExitFadeTimer > 5)
                {
                    Style.normal.textColor = Color.white;
                    // Starts at three quarters of the screen height and falls by 40 per second.
                    // With 1080 lines it reaches zero at 5 + 810 / 40 = 25.25 seconds, after which
                    // the title line also moves up.
                    float OffsetFadeTimer = Screen.height * 0.75f - (ExitFadeTimer - 5) * 40;



                    Rect TextRect = new Rect(Screen.width * 0.5f - 200, (Screen.height * 0.25f) - 50, 400, 100);

                    float OldY = TextRect.y;
                    TextRect.y += Mathf.Min(0.0f,OffsetFadeTimer);

                    GUI.Label(TextRect, "To be continued ...");
                    TextRect.y = OldY + 60.0f + OffsetFadeTimer;
                    Style.fontSize = 20;
                    GUI.Label(TextRect, "Made by");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Alex Example (Sampledev)");
                    TextRect.y += 30;
                    GUI.Label(TextRect, "Music by");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Sam Sample (Samplesound)");

                    TextRect.y += 60;
                    GUI.Label(TextRect, "I want to make sequels to this game");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "With new mechanics, puzzle, more story ...");
                    TextRect.y += 30;
                    GUI.Label(TextRect, "So, if you liked the game");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Consider showing support at : ");
                    TextRect.y += 40;
                    GUI.Label(TextRect, "sampledev.example");
                    TextRect.y += 40;
                    GUI.Label(TextRect, "social.example/sampledev");

                    TextRect.y += 80;
                    GUI.Label(TextRect, "Thanks to playtesters :");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Tester One, Tester Two, Tester Three");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Tester Four, Tester Five, Tester Six");
                    TextRect.y += 20;
                    TextRect.y += 20;
                    if (PlayerPrefs.HasKey("Easter01"))
                    {
                        GUI.Label(TextRect, "You found the secret place, yeah!");
                        TextRect.y += 20;
                    }
                    else
                    {
                        GUI.Label(TextRect, "By the way, you did not find the secret place near the beginning.");
                        TextRect.y += 20;
                    }


                    TextRect.y += 20;
                    GUI.Label(TextRect, "Tools :");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "SimpleLightProbePlacer (Chris Sample)");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Curves and Splines Tutorial (Catlike Coding)");
                    TextRect.y += 30;
                    GUI.Label(TextRect, "Sfx :");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "soundjay.com");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "pond5.com");
                    TextRect.y += 30;
                    GUI.Label(TextRect, "Fonts :");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Carolingia (Font Author)");
                    TextRect.y += 20;
                    GUI.Label(TextRect, "Bradley Gratis (Pat Sample)");


                    TextRect.y += 80;
                    // The closing lines stop scrolling at 50 pixels above mid-screen and stay
                    // there once the rest has passed.
                    TextRect.y = Mathf.Max(Screen.height * 0.5f - 50, TextRect.y);
                    GUI.Label(TextRect, "Thanks for playing");
                    TextRect.y += 60;
                    GUI.Label(TextRect, "sampledev.example");
                    TextRect.y += 40;
                    GUI.Label(TextRect, "social.example/sampledev");
                    TextRect.y += 40;
                }
            }
            else if(FinishGoToEaster && IsEaster)
            {
                Style.normal.textColor = Color.white;

                Rect TextRect = new Rect(Screen.width * 0.5f - 400, Screen.height * 0.75f - 50, 800, 100);
                GUI.Label(TextRect, "You found the secret place");
                TextRect.y += 40;
                Style.fontSize = 30;
                GUI.Label(TextRect, "Now lets go back to the main room");
            }
        }

        // The warning text swaps every 2 seconds, following WarningTimer modulo 4.
        if(WarningMessageCounter > 0)
        {
            Style.normal.textColor = Color.black;
            Rect TextRect = new Rect(Screen.width * 0.5f - 300, Screen.height * 0.75f - 50, 600, 100);
            GUI.Box(TextRect, string.Empty);
            GUI.Label(TextRect, ((WarningTimer % 4.0f) < 2.0f) ? "Wandering around is fine" : "But if you are lost, press 'R'");
        }

        if (SpawnMessageTimer < 5.0f)
        {
            if (SpawnMessageTimer > 1.0f)
            {
                Style.normal.textColor = Color.black;
                Rect TextRect = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.75f - 50, 400, 100);
                GUI.Box(TextRect, string.Empty);
                GUI.Label(TextRect, SpawnMessage);
            }
            // OnGUI runs for several events a frame; the timer advances on the one repaint.
            if (Event.current.type == EventType.Repaint)
            {
                SpawnMessageTimer += Time.deltaTime;
            }
        }

        // Shows 20 characters per second. The remaining characters are drawn in a fully
        // transparent colour, so the line's layout stays fixed while the text is revealed. A 60
        // character message with a 3 second hide delay is fully shown at 3 seconds and closes at
        // 6.
        if (EuclidMessage && EuclidMessageTimer >= 0)
        {
            if (EuclidMessageWantSound)
            {
                Controler.GetAudioSource().PlayOneShot(EuclidMumbleSound);
                EuclidMessageWantSound = false;
            }


            float CharPerSecondShown = 20.0f;

            int StringLenth = EuclidMessageText.Length;
            int VisibleChar = Mathf.Min(StringLenth, (int)(EuclidMessageTimer * CharPerSecondShown));
            string VisibleString = EuclidMessageText.Substring(0, VisibleChar);
            string HiddedString = EuclidMessageText.Substring(VisibleChar);
            string FinalString = VisibleString + "<color=#00000000>" + HiddedString + "</color>";
            if (EuclidMessageTimer >= (StringLenth / CharPerSecondShown) + EuclidMessageHideDelay)
            {
                EuclidMessage = false;
                EuclidMessageTimer = 0.0f;
            }


            Style.normal.textColor = Color.white;
            Style.fontSize = 35;
            GUI.skin.font = EuclidTextFont;
            Rect TextRect = new Rect(Screen.width * 0.5f - 400, Screen.height * 0.75f - 50, 800, 100);
            // The background spans the full 800 pixel box while the text is inset 100 pixels on
            // each side. The regular font is restored afterwards for later GUI code.
            GUI.DrawTexture(TextRect, GUIEuclidBack);
            TextRect.x += 100;
            TextRect.width = 600;
            GUI.Label(TextRect, FinalString);
            GUI.skin.font = TextFont;
        }

        // The controller's own GUI is drawn last, over everything above.
        if (Controler)
            Controler.SpecialOnGUI();
    }
}
