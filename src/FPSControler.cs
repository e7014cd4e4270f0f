/*
 * Drives a first-person player whose down is its own −up. Update reads look input, turns the body
 * about its local up and the camera in pitch, and runs the pause menu. UpdatePhysicPass, run from
 * FixedUpdate when UpdateOwnPhysicPass is set or by any caller of the public method, moves the
 * capsule with sweeps, applies gravity and jumps, eases toward a cinematic pose, and handles
 * picking and dropping a cube. The jump press is latched in Update and cleared by the physics
 * pass. CharacterTargetRot and CameraTargetRot are the shared rotation state that every path
 * writes back to the transforms.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;

public class FPSControler : MonoBehaviour {

	public float WalkSpeed = 1;
	public float JumpSpeed = 1;
	public float GravityStrength = 10;
	/// <summary>
	/// Seconds since ground contact and since a jump press; both start far above the 0.2 s window,
	/// so no jump fires before the first real contact and press.
	/// </summary>
	float TimeLastGround = 10000;
	float TimeLastJumpRequest = 10000;


    Quaternion CharacterTargetRot = Quaternion.identity;
    Quaternion CameraTargetRot = Quaternion.identity;

    Vector3 Velocity = Vector3.zero;

    /// <summary>
    /// A lagged copy of the position that closes 10% of the remaining gap each physics pass.
    /// </summary>
    public Vector3 Pendulum = Vector3.zero;


    public CollisionFlags CollisionFlags;

	bool PreviouslyGrounded;
	bool JumpRequest;


    public bool ShowCrosshair = true;
    bool CursorIsLocked = true;

	public bool FinishGame;

	string DebugText1;
	string DebugText2;

	string InteractText;

    public float MouseViewSpeed = 0;
    public float PadViewSpeed = 0;
	
    public bool InvertedX = false;
    public bool InvertedY = false;

    public  bool UpdateOwnPhysicPass = false;
	int DebugAdvance = 0;


    public Transform CinePos;
    public bool IsInCine = false;
	float CineFactor;
	
	public Transform DebugSphere;

	bool DebugNoPhysic = false;
	bool DebugBlockGravity = false;

	bool InMenu = false;

	OptionMenu PauseMenu;
	OptionMenu OptionSubMenu;

		
	public Transform HandLocation;
	public Transform CubeInHand;

	private Vector3 CubeInHandOffset = new Vector3(0,0,0);

	/// <summary>
	/// Per-object count of outstanding DisableCollision calls; an object is listed only while its
	/// count is positive.
	/// </summary>
	private Dictionary<GameObject, int> DisabledColls = new Dictionary<GameObject, int>();

	/// <summary>
	/// Only layer 0 is swept and tested, so objects moved to layer 2 by DisableCollision are passed
	/// through.
	/// </summary>
	private int LayerMask = 1 << 0;
	
    Camera Cam;


    CapsuleCollider Caps;
    public Rigidbody Body;
	public GUISkin MySkin;
	public Texture TargetTexture;



	private AudioSource AudioSrc;
	private AudioSource AudioOtherSrc;

	public AudioClip[] FootStepsSfx;
	public AudioClip JumpSound;
	public AudioClip LandSound;
	public AudioClip CubePickSound;
	public AudioClip CubeDropSound;
	public AudioClip CubeCantPlaceSound;

	float NextStepSfx;
	
    void Awake()
    {

        
		Transform CamObj = transform.Find("FirstPersonCharacter");
        Cam = CamObj.gameObject.GetComponent<Camera>();

		AudioSource[] Sources = this.GetComponents<AudioSource>();

		// Needs at least two AudioSource components: the first plays steps, jumps and cube sounds,
		// and the second is handed out by GetAudioSource.
		AudioSrc = Sources[0];
		AudioOtherSrc = Sources[1];

		// These overwrite whatever speeds are set in the Inspector.
		this.WalkSpeed = 8;
		this.JumpSpeed = 9;

		// Main Menu
		OptionSubMenu = OptionMenu.ConstructOptionMenu(0.35f);
		OptionSubMenu.Height = 560;


		ControlMenu ControlSubMenu = ControlMenu.ConstructControlMenu(0.1f);
		ControlSubMenu.Height = 700;

		PauseMenu = new OptionMenu();
		PauseMenu.Height = 260;
		
		PauseMenu.AddItem( OptionMenu.Item.ItemAction("Resume",(OptionMenu.Item Cur)=>{
			PortalManager.Instance.Controler.QuitMenu();
		}));
		// Leaves the menu first, so the cursor is relocked before the reset runs.
		PauseMenu.AddItem( OptionMenu.Item.ItemAction("Reset",(OptionMenu.Item Cur)=>{
			PortalManager.Instance.Controler.QuitMenu();
			PortalManager.Instance.ManualReset();
		}));
		PauseMenu.AddItem( new OptionMenu.Item("Options",OptionSubMenu));
		PauseMenu.AddItem( new OptionMenu.Item("Controls",ControlSubMenu));

		PauseMenu.AddItem( OptionMenu.Item.ItemAction("Quit game",(OptionMenu.Item Cur)=>{
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);
		}));
		PauseMenu.AddItem( OptionMenu.Item.ItemAction("Quit to desktop",(OptionMenu.Item Cur)=>{
			Application.Quit();
		}));
    }


    // Use this for initialization
    void Start()
    {

		Pendulum = Vector3.zero;

        Caps = this.gameObject.GetComponent<CapsuleCollider>();
        Body = this.gameObject.GetComponent<Rigidbody>();
        CharacterTargetRot    = transform.localRotation;
        CameraTargetRot = Cam.transform.localRotation;



		HandLocation = this.transform.FindChild("HandLocation");

		// Runs in Start because the submenu is only built in Awake.
		OptionSubMenu.ApplyChanges();
    }

    
    /// <summary>
    /// Keeps camera pitch within ±90 degrees. For a pure pitch quaternion scaled so that w is 1, x
    /// equals tan(pitch/2). Example: pitch 120° gives x ≈ 1.732, angle 120 is clamped to 90, and x
    /// becomes tan 45° = 1.
    /// </summary>
    Quaternion ClampRotationAroundXAxis(Quaternion q)
    {
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1.0f;
        
        float angleX = 2.0f * Mathf.Rad2Deg * Mathf.Atan(q.x);
        
        angleX = Mathf.Clamp(angleX, -90, 90);
        
        q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angleX);
        
        return q;
    }
    
	public bool IsInMenu()
	{
		return InMenu;
	}

	public void QuitMenu()
	{
		InMenu = false;

		CursorIsLocked = true;
		
	}

	/// <summary>
	/// Cancel toggles the pause menu, and leaving is refused while PauseMenu.CanQuit is false.
	/// While CursorIsLocked is set, the lock is re-applied every frame.
	/// </summary>
	void LockUpdate()
	{
		
		
		if( CrossPlatformInputManager.GetButtonDown("Cancel"))
		{
			if(InMenu)
			{
				if(PauseMenu.CanQuit())
				{
					QuitMenu();
				}
			}
			else
			{
				InMenu = true;
				PauseMenu.Reset();

				CursorIsLocked = false;
			
			}
		}



		if(CursorIsLocked)
		{
			Cursor.lockState = CursorLockMode.Locked;
			Cursor.visible = false;
		}
    }

	
	
	public AudioSource GetAudioSource()
	{
		return AudioOtherSrc;
	}


	/// <summary>
	/// Down follows the player's own up axis, so ForceRotate and SetRotate turn gravity too. The
	/// result is a unit vector, and GravityStrength scales it.
	/// </summary>
	public Vector3 GetGravity()
	{
		return - transform.up;
	}

    public void SetMouseViewSpeed(float NewSpeed)
    {
        MouseViewSpeed = NewSpeed;
    }

    public void SetPadViewSpeed(float NewSpeed)
    {
        PadViewSpeed = NewSpeed;
    }


    // Update is called once per frame
    void Update()
    {

		if(DebugNoPhysic)
			return;

        // Speed 0 gives factor 2, and speed 10 gives 3.
        float MouseViewSpeedFactor = 2.0f + MouseViewSpeed * 0.1f;
        float PadViewSpeedFactor = 2.0f + MouseViewSpeed * 0.1f;

        // Mouse part
        float MouseX = CrossPlatformInputManager.GetAxis("Mouse X") * MouseViewSpeedFactor;
        float MouseY = CrossPlatformInputManager.GetAxis("Mouse Y") * PadViewSpeedFactor;


        // Pad part
        float PadX = Input.GetAxis("Xbox360ControllerRightX");
        float PadY = Input.GetAxis("Xbox360ControllerRightY");

        // Stick input is a held position, so it is scaled by deltaTime: with PadViewSpeed 0, a
        // full stick turns 100 degrees per second.
        float PowerPad = (100.0f + PadViewSpeed*5) * Time.deltaTime;

        // Stick values within 0.05 of rest are ignored as drift.
        if(Mathf.Abs(PadX) > 0.05)
        {
            MouseX = MouseX + PadX*PowerPad;
        }

        if(Mathf.Abs(PadY) > 0.05)
        {
            MouseY = MouseY - PadY*PowerPad;
        }

        if(InvertedY)
        {
            MouseY = -MouseY;
            PadX = - PadX;
        }

        if(InvertedX)
        {
            MouseX = -MouseX;
            PadY = - PadY;
        }


		// GetButtonDown is true for one rendered frame only, which may have no physics step, so
		// the press is latched until UpdatePhysicPass consumes and clears it.
		if(!InMenu)
			if(!JumpRequest)
				JumpRequest = CrossPlatformInputManager.GetButtonDown("Jump");
		
        // Look input is zeroed instead of skipping the rest, so the target rotations, which the
        // cinematic blend changes, are still written to the transforms.
        if(InMenu || IsInCine)
        {
            MouseX *= 0;
            MouseY *= 0;
        }

        CharacterTargetRot *= Quaternion.Euler (0f, MouseX, 0f);
        
        CameraTargetRot *= Quaternion.Euler (-MouseY, 0f, 0f);





        CameraTargetRot = ClampRotationAroundXAxis (CameraTargetRot);
        
        transform.localRotation =  CharacterTargetRot;
        Cam.transform.localRotation = CameraTargetRot;
      
		LockUpdate();
		if(InMenu)
		{
			PauseMenu.Update();
		}

    }

	
	/// <summary>
	/// Copies the hand pose onto the held cube; call it after the player has moved, or the cube
	/// shows at the old hand pose.
	/// </summary>
	public void BeforeRenderingUpdate()
	{
		if(CubeInHand != null)
		{
			CubeInHand.transform.position = HandLocation.position;
			CubeInHand.transform.rotation = HandLocation.rotation ;
		}
	}


	void FixedUpdate()
	{
		if(UpdateOwnPhysicPass)
			UpdatePhysicPass();
	}

    /// <summary>
    /// Turns the body and the current velocity together by Rot, so momentum keeps its direction
    /// relative to the player; camera pitch is untouched.
    /// </summary>
    public void ForceRotate(Quaternion Rot)
    {
        CharacterTargetRot = Rot*CharacterTargetRot;
        Velocity = Rot * Velocity;

        transform.localRotation =  CharacterTargetRot;
        Cam.transform.localRotation = CameraTargetRot;
    }

    /// <summary>
    /// Sets the body rotation outright, stops all motion and levels the camera pitch.
    /// </summary>
    public void SetRotate(Quaternion Rot)
    {
        CharacterTargetRot = Rot;
        Velocity = Vector3.zero;
        CameraTargetRot = Quaternion.identity;

        transform.localRotation = CharacterTargetRot;
        Cam.transform.localRotation = CameraTargetRot;
    }

	
	/// <summary>
	/// Reference-counted: two disables then one enable leave the count at 1 and the object still on
	/// layer 2; the second enable drops it to 0 and restores layer 0. An enable with no prior
	/// disable only logs an error.
	/// </summary>
	public void DisableCollision(GameObject Obj, bool Disable)
	{
		if(DisabledColls.ContainsKey(Obj) )
		{
			DisabledColls[Obj] += ((Disable)?(1):(-1));
			if(DisabledColls[Obj] <= 0)
			{
				Obj.layer = 0;
				DisabledColls.Remove(Obj);
			}
		}
		else
		{
			if(Disable)
			{
				Obj.layer = 2; // Ignore raycast
				DisabledColls[Obj] = 1;
			}
			else
			{
				Debug.LogError("Wrong number of disable collision : "+Obj.name);
			}
		}

	}

	/// <summary>
	/// Returns false with no effect when Cube is null or a cube is already held. Making the cube
	/// kinematic and a trigger lets BeforeRenderingUpdate carry it and keeps it out of the player's
	/// sweeps, which ignore triggers.
	/// </summary>
	public bool PickCube(Transform Cube)
	{

		if(Cube == null || CubeInHand != null)
			return false;


		AudioSrc.PlayOneShot(CubePickSound);

		CubeInHand = Cube;
		Rigidbody Rb = CubeInHand.gameObject.GetComponent<Rigidbody>();
		if(Rb)
		{
			Rb.isKinematic = true;
		}
		
		Collider Coll = CubeInHand.gameObject.GetComponent<Collider>();
		if(Coll)
		{
			Coll.isTrigger = true;
		}

		DuplicateObj Dupliq = CubeInHand.gameObject.GetComponent<DuplicateObj>();
		if(Dupliq)
		{
			Dupliq.Pick();
		}
		return true;
	}

	public void DropCube()
	{

		if(CubeInHand == null)
			return;

		// The held cube is a trigger and is skipped here. Any solid layer-0 collider within 0.5
		// units blocks the drop, and the cube stays in hand.
		if(Physics.CheckSphere(CubeInHand.position, 0.5f, LayerMask, QueryTriggerInteraction.Ignore))
		{
			AudioSrc.PlayOneShot(CubeCantPlaceSound);
			return;
		}

		AudioSrc.PlayOneShot(CubeDropSound);


		DuplicateObj Dupliq = CubeInHand.GetComponent<DuplicateObj>();

		if(Dupliq != null)
		{
			// Given the player's current down before Drop is called.
			Dupliq.GravityVector = GetGravity();
			Dupliq.Drop();
		}
		Rigidbody Rb = CubeInHand.gameObject.GetComponent<Rigidbody>();
		if(Rb)
		{
			Rb.isKinematic = false;
		}
		Collider Coll = CubeInHand.gameObject.GetComponent<Collider>();
		if(Coll)
		{
			Coll.isTrigger = false;
		}

		CubeInHand = null;

	}

	/// <summary>
	/// Picks a random clip from index 1 to the last, since the int Range excludes its max, plays
	/// it, then swaps it into index 0 so it cannot be picked next time. Example with clips A, B, C:
	/// picking 2 plays C and leaves C, B, A.
	/// </summary>
	void PlayFootSound()
	{
		int ID = Random.Range(1, FootStepsSfx.Length);
		AudioSrc.clip = FootStepsSfx[ID];
		AudioSrc.PlayOneShot(AudioSrc.clip);
		FootStepsSfx[ID] = FootStepsSfx[0];
		FootStepsSfx[0] = AudioSrc.clip;
	}

	
    public void UpdatePhysicPass()
    {
		if(DebugNoPhysic)
			return;

		
        float CurX = CrossPlatformInputManager.GetAxis("Horizontal");
        float CurY = CrossPlatformInputManager.GetAxis("Vertical");
        #region Inputs

		
		if(InMenu)
		{
			CurX = 0;
			CurY = 0;
		}

        Vector2 CharMove = new Vector2(CurX, CurY);
        
        
        // Diagonal input can reach length 1.41; normalizing keeps diagonal walking as fast as
        // straight walking.
        if (CharMove.sqrMagnitude > 1f)
        {
            CharMove.Normalize();
        }
        #endregion

        Vector3 Force = this.transform.forward*CharMove.y + this.transform.right*CharMove.x;
        
        
		Vector3 ThisGravity = GetGravity();

		// The cast radius is 1.5 times the collider's, so sweeps stop with extra clearance.
		float CapsuleRadius = Caps.radius*1.5f;
		float CapsuleHeight = Caps.height;
		

		DebugText2 = "flying";
        #region Ground test
		bool IsGroundedCurrent = false;

		Vector3 p1 = this.transform.position;

		float Height = CapsuleHeight*0.5f-CapsuleRadius*0.0f;
		

		// P1 and P2 are sphere centres offset downward, by one radius and by half the height, so
		// the sweeps use the lower half of the body.
		Vector3 P1 = ThisGravity*(CapsuleRadius*1);
		
		Vector3 P2 = ThisGravity*Height;

		float Dist = 0.15f;

		RaycastHit GroundHit;
		// Sweeps the lower capsule 0.15 units down; any layer-0 hit counts as grounded.
		if( Physics.CapsuleCast( this.transform.position+P1, this.transform.position+P2, CapsuleRadius, ThisGravity, out GroundHit , Dist, LayerMask, QueryTriggerInteraction.Ignore))
		{
			IsGroundedCurrent = true;
		}

        #endregion


		float DistToCheckWall = 0.5f;
		RaycastHit HitWall;
		if( Physics.CapsuleCast( this.transform.position+P1, this.transform.position+P2, CapsuleRadius, ThisGravity, out HitWall , DistToCheckWall, LayerMask, QueryTriggerInteraction.Ignore))
		{
			
			// Only floors whose normal is within about 53 degrees of up (dot above 0.6) redirect
			// the walk. The walk is turned along the slope at unchanged speed, so ramps are
			// followed.
			if(Vector3.Dot(HitWall.normal, -ThisGravity) > 0.60f)
			{
				Force = Vector3.ProjectOnPlane(Force, HitWall.normal).normalized*Force.magnitude;
			}
			
		}
        
        #region Apply move
		float MoveSpeed = WalkSpeed;
		Vector3 MoveVec;
		MoveVec.x = Force.x*MoveSpeed;
		MoveVec.y = Force.y*MoveSpeed;
		MoveVec.z = Force.z*MoveSpeed;
       

		float TimeStep = Time.fixedDeltaTime;
		// Move with RayCast to avoid wall
		DebugText1 = "None";
		// Skin is the gap kept from whatever is hit: casts look Skin further and stop Skin short.
		float Skin = 0.1f;
        {
			Vector3 Delta = MoveVec*TimeStep;
			
            
            float DeltaLen = Delta.magnitude;
			if(DeltaLen > 0.0f)
			{
				Vector3 DeltaDir = Delta.normalized;

				RaycastHit Hit;
				
				Vector3 FinalPos = (this.transform.position+Delta);
				
				// Example: a 1.0 move hits a wall at 0.6. The capsule advances 0.5 and REST is
				// 0.5. REST is then scaled by the share of the move along the wall,
				// Normal.magnitude, and a second sweep slides it along the wall.
				if( Physics.CapsuleCast( this.transform.position+P1, this.transform.position+P2, CapsuleRadius, DeltaDir, out Hit , DeltaLen+Skin, LayerMask, QueryTriggerInteraction.Ignore))
				{

					// Stop at the hit point
					float QuickDist = Mathf.Max(0,Hit.distance-Skin);

					float REST = Mathf.Max(0,DeltaLen-Hit.distance+Skin);

					Vector3 FirstP = DeltaDir*QuickDist;

					Vector3 Normal = DeltaDir - Hit.normal*(Vector3.Dot(Hit.normal, DeltaDir));

					REST *= Normal.magnitude;

					Normal.Normalize();

					FinalPos = this.transform.position + FirstP;

					Vector3 LastPoint = FinalPos+Normal*REST;
					

					// A second hit stops the slide Skin short; no third slide is tried.
					if( Physics.CapsuleCast( FinalPos + P1, FinalPos + P2, CapsuleRadius, Normal, out Hit , REST+Skin, LayerMask, QueryTriggerInteraction.Ignore))
					{

						LastPoint = FinalPos + Normal*Mathf.Max(0,Hit.distance-Skin);

						if(DebugSphere!= null)
						{
							DebugSphere.transform.position = Hit.point;
							DebugSphere.transform.rotation = Quaternion.LookRotation(Hit.normal, this.transform.up);
							DebugText1 = Hit.collider.name;
						}
					}
					FinalPos = LastPoint;
					

				}


		        
		        this.gameObject.transform.position = FinalPos;
			}
        }
        #endregion


        #region Ground
        
        if (IsGroundedCurrent)
        {
            TimeLastGround = 0;
        }
        
        if (JumpRequest)
        {
            TimeLastJumpRequest = 0;
        }
        bool Done = PortalManager.Instance.FinishGame;

		if(!IsGroundedCurrent)
		{
			if(!DebugBlockGravity)
			{
				Vector3 Acc = ThisGravity*GravityStrength;
				Velocity += Acc * TimeStep;
			}
			
			NextStepSfx = 0.0f;
		}
		else
		{
			// Velocity still holds the fall speed here, so landings faster than 10 units/s play
			// the land sound and slower ones a footstep. Once the game is finished, these sounds
			// are skipped.
			if(!Done && !PreviouslyGrounded)
			{
				if(Velocity.magnitude > 10)
				{
					AudioSrc.clip = LandSound;
					AudioSrc.Play();
				}
				else
				{
					PlayFootSound();
				}
				NextStepSfx = 0.7f;
			}
			Velocity = Vector3.zero;
			
			if(!Done && CharMove.sqrMagnitude > 0.01f)
			{
				

				NextStepSfx -= TimeStep;
				if(NextStepSfx <= 0.0f)
				{
					PlayFootSound();
					
					NextStepSfx = Random.Range(0.5f, 0.7f);
				}
			}
		}


        // A jump needs ground contact and a jump press, each within the last 0.2 s, so a press
        // just before landing or just after leaving an edge still counts. Both timers are then
        // pushed past the window, so one press gives one jump.
        if(TimeLastGround < 0.2f && TimeLastJumpRequest < 0.2f)
        {
            
			Velocity -= ThisGravity*JumpSpeed;
            
            TimeLastJumpRequest = 1000;
            TimeLastGround = 10000;

			if(!Done)
			{				
				AudioSrc.clip = JumpSound;
				AudioSrc.Play();
				NextStepSfx = 0.7f;
			}
        }
        JumpRequest = false;

        // The timers stop counting at 1000, and the reset values already sit above it.
        if(TimeLastGround < 1000)
        TimeLastGround += TimeStep;
        if(TimeLastJumpRequest < 1000)
        TimeLastJumpRequest += TimeStep;

        PreviouslyGrounded = IsGroundedCurrent;
        #endregion

		
		#region Walls
		
		{
			// Moves by Velocity in its own sweep. On a hit, the move is cut Skin short and
			// Velocity is set to the distance actually travelled, so striking a ceiling ends the
			// jump.
			Vector3 Delta = Velocity*TimeStep;
			RaycastHit Hit;
			if(Delta.magnitude > 0.0f)
			{
				
				if( Physics.CapsuleCast( this.transform.position+P1, this.transform.position+P2, CapsuleRadius, Delta.normalized, out Hit , Delta.magnitude+Skin, LayerMask, QueryTriggerInteraction.Ignore))
				{
					
					// Stop at the hit point
					Delta = Delta.normalized*Mathf.Max(0,Hit.distance-Skin);
					
					Velocity = Delta / TimeStep;
					
				}
				
				this.gameObject.transform.position += Delta;
			}
		}
		#endregion
		if(CinePos != null)
		{
			// CineFactor rises at 1 per second while IsInCine and falls at the same rate
			// afterwards, clamped to 0..1. Each step pulls position and rotation toward CinePos by
			// that fraction.
			CineFactor = Mathf.Clamp01(CineFactor+ ((!IsInCine)?(-TimeStep):(TimeStep*1.0f)));

			if(CineFactor > 0.001f)
			{
				this.transform.position = Vector3.Lerp(this.transform.position, CinePos.position, CineFactor);

				CharacterTargetRot = Quaternion.Slerp(this.transform.rotation, CinePos.rotation, CineFactor);
				CameraTargetRot = Quaternion.Slerp(CameraTargetRot, Quaternion.identity, CineFactor);

			}
		}


		{
			Vector3 NewPos = this.transform.position;

			Pendulum = Vector3.Lerp(Pendulum, NewPos, 0.1f);

		}
		
		// Interact
		InteractText = string.Empty;
		
		if(!InMenu)
		{
			bool Fire1 = (CrossPlatformInputManager.GetButton("Fire1"));


			if(CubeInHand != null)
			{
				InteractText = "Drop";
				// Acts only on the step where Fire1 goes from up to down.
				if(Fire1 && !LastFire1)
				{
					DropCube();
				}
			}
			else
			{
				// Picks the nearest InteractBox within 3 units of the camera, unless a solid collider
				// stands in front of it; a box's Owner is picked in place of the box if set.
				RaycastHit[] RayInters = Physics.RaycastAll(Cam.transform.position, Cam.transform.forward, 3.0f);
				// RaycastAll gives its hits in no set order.
				System.Array.Sort(RayInters, (A, B) => A.distance.CompareTo(B.distance));
				
				foreach(RaycastHit RayInter in RayInters)
				{
					InteractBox Box = RayInter.collider.GetComponent<InteractBox>();
					if(Box != null)
					{
						InteractText = "Pick";
						if(Fire1 && !LastFire1)
						{

							Transform Target = Box.transform;
							if(Box.Owner != null)
							{
								Target = Box.Owner.transform;
							}

							if(PickCube(Target))
							{
								
							}

							
						}
						break;
					}
					if(!RayInter.collider.isTrigger)
					{
						break;
					}
				}
			}
			LastFire1 = Fire1;
			
		}
		else
		{
			// Kept current in the menu, so the click that resumes picks nothing.
			LastFire1 = CrossPlatformInputManager.GetButton("Fire1");
		}

	}


	bool LastFire1 = false;
	// Special method to have gui on top of post process.
	public void SpecialOnGUI()
    {
        

		GUI.skin = MySkin;
		GUIStyle style = GUI.skin.GetStyle("Label");
		
		// GetStyle returns the skin's own Label style, so these settings persist and also apply to
		// later labels drawn with this skin.
		style.fontSize = 30;
		style.alignment = TextAnchor.MiddleCenter;


		if(!this.FinishGame)
		{

			style.normal.textColor = Color.black;

			// A 100×50 box centred horizontally, with its top edge at mid-screen, just below the
			// crosshair.
			Rect center = new Rect(Screen.width * 0.5f - 50.0f, Screen.height * 0.5f, 100, 50);
			
			if( InteractText != null && InteractText != string.Empty)
			{
				GUI.Box(center, string.Empty);
				GUI.Label(center, InteractText);
			}

			center.y += 30;
		}

		
		if(InMenu)
		{
			
			style.normal.textColor = Color.black;
			
			Rect center2= new Rect(Screen.width * 0.5f - 200.0f, Screen.height * 0.15f, 400.0f, 100);
			
			GUI.Box(center2, string.Empty);
			GUI.Label(center2, "Menu");

			PauseMenu.OnGUI();
			
		}

        if(!IsInCine && !InMenu && ShowCrosshair)
        {
		    float LittleTargetSize = 16;
		    // A 32-pixel square centred on the screen.
		    GUI.DrawTexture(new Rect(Screen.width *0.5f-LittleTargetSize, Screen.height *0.5f-LittleTargetSize, LittleTargetSize*2, LittleTargetSize*2), TargetTexture) ;
        }
		
	}
}
