/*
 * Runs the title screen. Start builds a root menu of actions and two prepared submenus, Update and
 * OnGUI pass each frame to that menu, and the chosen action loads a scene. Saved progress lives in
 * PlayerPrefs. Its spawn keys decide whether Continue appears and which scene index loads, and New
 * Game deletes them before loading.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;

public class IntroMenu : MonoBehaviour {
	
	public Font TextFont;
	public GUISkin MySkin;

	private OptionMenu MainMenu;
	
	private bool CursorIsLocked = true;

	void Start () {
		// This must run before ConstructOptionMenu, because the Quality item reads its starting
		// index from the "Option_Quality" key, so the list opens on the current quality level.
		PlayerPrefs.SetInt("Option_Quality", QualitySettings.GetQualityLevel() );

		OptionMenu OptionsChoice = OptionMenu.ConstructOptionMenu(0.35f);
		OptionsChoice.Height = 560.0f;

		ControlMenu ControlsChoice = ControlMenu.ConstructControlMenu(0.1f );
		ControlsChoice.Height = 800.0f;


		MainMenu = new OptionMenu();
		// Continue is offered only when a spawn location has been saved; otherwise New Game
		// becomes the first item.
		if ( PlayerPrefs.HasKey("SpawnLocation") ) {
			MainMenu.AddItem ( OptionMenu.Item.ItemAction ( "Continue", delegate ( OptionMenu.Item Cur ) {
				LaunchGame(false);
			}) );
		}

		MainMenu.AddItem ( OptionMenu.Item.ItemAction ( "New Game", delegate ( OptionMenu.Item Cur ) {
			LaunchGame(true);
		}) );
		MainMenu.AddItem ( new OptionMenu.Item( "Options", OptionsChoice )  );
		MainMenu.AddItem ( new OptionMenu.Item( "Controls", ControlsChoice )  );
		MainMenu.AddItem ( OptionMenu.Item.ItemAction ( "Quit to desktop", delegate ( OptionMenu.Item Cur ) {
			Application.Quit();
		}) );


		// The menu's top is placed at 75% of screen height, less 50 pixels, as OptionMenu.OnGUI
		// computes it.
		MainMenu.YPercent = 0.75f;
	}

	void LockUpdate() {

		if ( CrossPlatformInputManager.GetButtonDown("Cancel") ) {
			// Cancel quits only from the root menu. While a submenu is open CanQuit is false, and
			// the submenu's own Cancel handling closes it instead.
			if ( MainMenu.CanQuit() == true ) {
				Application.Quit();
				CursorIsLocked = false;
			}
		}

		// The cursor is locked and hidden again every frame while this flag is set.
		if ( CursorIsLocked ) {
			Cursor.lockState = CursorLockMode.Locked; // confined, locked or none.
			Cursor.visible = false;
		} else if ( !CursorIsLocked ) {
		}
	}

	public static void ClearAllSaveString() {
		PlayerPrefs.DeleteKey ( "SpawnLocation" );
		PlayerPrefs.DeleteKey ( "SpawnScene" );

		PlayerPrefs.DeleteKey ( "Puz01" );
		PlayerPrefs.DeleteKey ( "Puz02" );
		PlayerPrefs.DeleteKey ( "Puz03" );
		PlayerPrefs.DeleteKey ( "Puz04" );

		PlayerPrefs.DeleteKey ( "Easter01" );

		PlayerPrefs.DeleteKey ( "EuclidGlobMess_1" );
		PlayerPrefs.DeleteKey ( "EuclidGlobMess_2" );
		PlayerPrefs.DeleteKey ( "EuclidGlobMess_3" );

		PlayerPrefs.DeleteKey ( "EuclidGlobMessEnd_1" );
		PlayerPrefs.DeleteKey ( "EuclidGlobMessEnd_2" );

		PlayerPrefs.DeleteKey ( "EuclidPuzzleMess_0" );
		PlayerPrefs.DeleteKey ( "EuclidPuzzleMess_1" );
		PlayerPrefs.DeleteKey ( "EuclidPuzzleMess_2" );


		PlayerPrefs.DeleteKey ( "LastCompletedChapter" );

		

		// Removes EuclidMss_1_0 through EuclidMss_4_1, eight keys in all.
		for ( int i = 1 ; i <= 4 ; i ++ ) {
			for ( int j = 0 ; j < 2 ; j ++ ) {
				PlayerPrefs.DeleteKey( "EuclidMss_" + i + "_" + j );
			}
		}
	}

	static void LaunchGame( bool Reset ) {
		if ( Reset ) {
			ClearAllSaveString();
		}

		// Scene index 1 is used when no spawn scene is saved, which is always the case after a
		// reset because ClearAllSaveString deletes that key.
		int SpawnSceneIndex = 1;
		if ( PlayerPrefs.HasKey("SpawnScene") ) {
			SpawnSceneIndex = PlayerPrefs.GetInt("SpawnScene");
		}

		SceneManager.LoadScene( SpawnSceneIndex );
	}

	// Update is called once per frame
	void Update () {
		LockUpdate();
		MainMenu.Update();
	}

	void OnGUI() {
		// Skin, font and label style are set on every OnGUI pass before the menu draws, so the
		// menu's labels pick them up.
		GUI.skin = MySkin;
		GUI.skin.font = TextFont;

		GUIStyle EditorTextStyle = GUI.skin.GetStyle("Label");
		EditorTextStyle.fontSize = 30;
		EditorTextStyle.alignment = TextAnchor.MiddleCenter;

		MainMenu.OnGUI();

		// The version label sits 50 pixels above the bottom-left corner of the screen.
		Rect TextRect = new Rect(50.0f, Screen.height - 50, 100.0f, 50.0f);
		GUI.Label( TextRect , "v1.2" );
	}
	
}
