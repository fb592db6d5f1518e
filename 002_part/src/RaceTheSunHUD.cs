/*
 * Draws the game's immediate-mode GUI for every game state: the launch screen with a scrolling
 * news column, the main menu, the in-game HUD and pause menu, the game-over and level-up screens,
 * and popups stacked over them (modal dialog, options, email signup, full-version and controller
 * info). Each OnGUI pass picks masterWindowLayer from the show-flags, scales drawing to a
 * 1280-unit-wide canvas inside the letterboxed region and dispatches on GameState's current state.
 * Buttons only fire when the layer being drawn equals masterWindowLayer. Keyboard, gamepad and
 * phone-stick navigation moves focus along the links built in SetupButtonMaps, and Update latches
 * one action press per frame for DoButton to consume. Multi-step flows such as the end-of-round
 * stats, level-ups, hints and dialogs run as coroutines that poll flags which the draw methods
 * clear, and Init must run first because it fetches Player and GameState and builds the button
 * map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using ObtaNo.IO;

/// <summary>
/// ExecuteInEditMode lets OnGUI and Update run in the editor as well; Init skips all setup unless
/// the application is playing, and OnGUI falls back to the launch-screen state when mGameState is
/// unset.
/// </summary>
[Serializable][ExecuteInEditMode]
public class RaceTheSunHUD : MonoBehaviour,
  LatestNewsListener
{
  public GUISkin mHUDGuiSKin;
  public Texture mPowerupContainerTex, mJumpPowerupTex, mObjectivesBG, mAbilitiesBG;
  public Texture mAbilityIconPlaceholder;
  public Texture mLeftArrow;
  public Texture mPauseTex, mQuitTex, mHelpScreenTex, mAbilityLockedIcon, mAbilitySelectedTex, mHighlightTex;

  /// <summary>
  /// Launch-screen artwork and news-panel layout come from the inspector; mLaunchScreenNewsAreaRect
  /// is in the scaled GUI space that OnGUI sets up, not in screen pixels.
  /// </summary>
  public Texture mLaunchScreenTex;
  public Rect mLaunchScreenNewsAreaRect;
  /// <summary>
  /// Tint for news items that are neither hovered nor keyboard-focused, also reused for the divider
  /// line beside the news column.
  /// </summary>
  public Color mLaunchScreenUnselectedNewsColor = Color.gray;
  public Texture mLaunchScreenNewsArrow;

  /// <summary>
  /// Tint for the multiplier's background plate; Multiplier_Flash_Internal oscillates it and sets
  /// it back to white when its timer runs out.
  /// </summary>
  private Color mMultiplierBGColor = Color.white;

  private Vector2 mLaunchScreenNewsScrolPos;
  private List<NewsItem> mLoadedNewsItems = new List<NewsItem>();
  /// <summary>
  /// Index of the news item that last received keyboard focus, so DrawLaunchScreen only
  /// auto-scrolls once when focus moves to a different item instead of fighting manual scrolling
  /// every frame.
  /// </summary>
  int mKeyboardSelectedeNewsItemIdx = 0;
  /// <summary>
  /// Selects the placeholder text DrawLaunchScreen shows while no news items are loaded; set by the
  /// news listener callbacks.
  /// </summary>
  private NewsState mRemoteNewsState;
  /// <summary>
  /// Layer identifiers compared between masterWindowLayer and drawingWindowLayer; they are separate
  /// from the window ids passed to GUI.Window, which use 1 to 4.
  /// </summary>
  const int WINDOW_ID_DEFAULT = 0;
  const int WINDOW_ID_EMAILPOPUP = 1;
  const int WINDOW_ID_FULLVERSION_POPUP = 2;
  const int WINDOW_ID_HELP = 3;
  const int WINDOW_ID_MODALDIALOG = 4;
  const int WINDOW_ID_OPTIONSPANEL = 5;
  const int WINDOW_ID_HIGHTLIGHTOVERLAY = 6;
  const int WINDOW_ID_LAUNCHSCREEN = 7;
  const int WINDOW_ID_OBTANOINFO = 8;

  /// <summary>
  /// Played on each focus move by HandleDirectionalInput and on each accepted button press or
  /// ability selection.
  /// </summary>
  public AudioClip menuSwapItemSound, menuSelectItemSound;
  /// <summary>
  /// Control names shared by GUI.SetNextControlName, the ButtonCollection entries and focus
  /// tracking; names built from a prefix get an index appended, so the third game mode button is
  /// ID_LaunchScreenPlayModePrefix + 2.
  /// </summary>
  const string ID_LaunchScreenPlayModePrefix = "Launch_ModeIndex_";
  const string ID_LaunchScreenExitGame = "Launch_Exit";
  const string ID_LaunchScreenFullScreen = "Launch_FullScreen";
  const string ID_LaunchScreenOptions = "Launch_Options";
  const string ID_LaunchScreenNewsItemPrefix = "Launch_LatestNews_";
  const string ID_LaunchScreenFullVersion = "ID_LaunchScreenFullVersion";
  const string ID_MainMenu_Play = "Play";
  const string ID_MainMenu_Help = "MainMenu_Help";
  const string ID_MainMenu_Options = "MainMenu_Options";
  const string ID_MainMenu_FullScreen = "MainMenu_Options";
  const string ID_MainMenu_News = "MainMenu_News";
  const string ID_MainMenu_Exit = "MainMenu_Exit";
  const string ID_StatsToggle = "Menu_MoreStats";
  const string ID_DeathMenu_Play = "DeathMenu_PlayAgain";
  const string ID_DeathMenuMoreStats = "DeathMenu_MoreStats";
  const string ID_DeathMenu_BackToMain = "DeathMenu_BackToMain";
  const string ID_EmailYes = "Dialog_EmailYes";
  const string ID_EmailLater = "Dialog_EmailLater";
  const string ID_EmailNever = "Dialog_EmailNever";
  const string ID_DialogYes = "Dialog_Yes";
  const string ID_DialogNo = "Dialog_No";
  const string ID_DialogSpecialYes = "Dialog_Special_Yes";
  const string ID_DialogSpecialNo = "Dialog_Special_No";
  const string ID_Options_Done = "Options_Done";
  const string ID_Options_FXVol = "Options_FXVolume";
  const string ID_Options_MusicVol = "Options_MusicVol";
  const string ID_Help_Done = "Help";
  const string ID_Pause_Resume = "Pause_Resume";
  const string ID_Pause_Options  = "Pause_Options";
  const string ID_Pause_Main  = "Pause_Main";
  const string ID_Pause_FullScreen = "Pause_FullScreen";
  const string ID_AbilitySlotPrefix = "Ability_Slot_";
  const string ID_ActiveAbility = "ActiveAbility";
  const string ID_LevelupOK = "LevelUp_Next";
  const string ID_HighlightOK = "Highlight_OK";
  const string ID_AutoPlay = "AutoToPlay";
  const string ID_MainMenu_GetMore = "Menu_GetMore";

  /// <summary>
  /// One short-lived text label; its position is stored as fractions of the GUI area, which
  /// DrawFloatingText multiplies by width and height.
  /// </summary>
  public class FloatingHudText
  {
    public Vector2 mPos;
    public string mText;
    public float mLifeLeft;
    /// <summary>
    /// Every floating text starts with this many seconds of life; UpdateFloatingText removes it
    /// once the countdown reaches zero.
    /// </summary>
    static float lifeTimeTotal = 0.75f;
    public float mScale;

    public FloatingHudText(Vector2 pos, string text, float scale)
    {
      this.mPos = pos;
      this.mText = text;
      this.mLifeLeft = RaceTheSunHUD.FloatingHudText.lifeTimeTotal;
      this.mScale = scale;
    }
  }

  public Texture mTriCounterFG, mTriCounterBG;
  public Texture mDefaultNewsItemImage;

  /// <summary>
  /// In 1280-unit GUI space, near the right edge of the canvas.
  /// </summary>
  public Rect pauseButtonRect = new Rect(1135, 10, 100, 70);

  /// <summary>
  /// One marquee rectangle per game mode; an x of -1000 marks a description not yet measured, which
  /// DrawLaunchScreen replaces with its measured size on first draw.
  /// </summary>
  Rect[] mLaunchScreenModeDescriptionRects;

  public Vector2 mObtaNoLogoPos;
  public Texture mObtaNoPopupTexture;

  /// <summary>
  /// Countdown from 0.75 s for the grow-and-fade effect on the tri combo meter; mTriGrabFlashIndex
  /// is the zero-based cell that pulses.
  /// </summary>
  float mTriGrabFlashTimeLeft;
  int mTriGrabFlashIndex;

  /// <summary>
  /// New button manager
  /// </summary>
  public ButtonCollection mButtonDefs;

  /// <summary>
  /// Null means nothing has keyboard focus, as during play; HandleDirectionalInput then does
  /// nothing and DoButton never flashes a control.
  /// </summary>
  ButtonInfo mCurrentFocusedButton;

  /// <summary>
  /// List capacity only; the list grows as AddFloatingText adds more.
  /// </summary>
  List<FloatingHudText> mFloatingText = new List<FloatingHudText>(10);

  /// <summary>
  /// Screen pixels per GUI unit, so that 1280 GUI units span the camera viewport's width; stays 1
  /// until NotifyResolutionChange runs.
  /// </summary>
  [NonSerialized]
  public float guiScaleFactor = 1;

  /// <summary>
  /// The letterboxed viewport in GUI units; OnGUI clips all state drawing to it and most layout
  /// uses its width and height.
  /// </summary>
  private Rect safeRegionRect;

  /// <summary>
  /// Mouse position in GUI units relative to the safe region with y growing downward, recomputed at
  /// the start of every OnGUI pass for hover and hit tests.
  /// </summary>
  [NonSerialized]
  public Vector3 mousePosGUI = Vector3.zero;

  /// <summary>
  /// Solid texture tinted through GUI.color for the fade overlay, the launch-screen backdrop and
  /// the news dividers.
  /// </summary>
  public Texture2D mFadeWhite;
  /// <summary>
  /// Full-screen overlay colour drawn last in OnGUI; an alpha of zero skips the overlay entirely.
  /// </summary>
  public Color mFadeColor;
  bool mFadeTexturesSetup = false;

  /// <summary>
  /// Persisted under the SaveGame key "death_tip_index" so successive deaths cycle through the tips
  /// across sessions.
  /// </summary>
  int nDeathTipIndex;
  string deathTip;
  bool showedObjectivesHint;

  private Player mPlayer;

  private GameState mGameState;

  bool guiEnabled = true;

  /// <summary>
  /// The visible game area in screen pixels, used only to place the controller logo.
  /// </summary>
  private Rect mSafeRegion;

  /// <summary>
  /// Offset of the game-over panel; DoEndGameSequence parks it well above the screen and lerps it
  /// to zero.
  /// </summary>
  private Vector2 PostGameStatsPos;

  /// <summary>
  /// Reset to null by every DrawAllAbilities call; hover code in the ability drawers fills it
  /// before the label is drawn.
  /// </summary>
  private string mGuiTooltip = null;

  bool postGameDrawStats = false;
  /// <summary>
  /// True for the one frame after MenuAction or a phone menu action; Update clears and re-latches
  /// it, and DoButton or ability selection clears it when they use it.
  /// </summary>
  bool bPendingActionPress;


  /// <summary>
  /// While true, completed objectives blink; set during the end-of-round sequence and for five
  /// seconds by DoObjectiveFlash.
  /// </summary>
  bool flashCompletedObjectives;

  /// <summary>
  /// The layer of window that the mouse is currently over; choose to draw or not draw based on this value
  /// </summary>
  int masterWindowLayer;

  /// <summary>
  ///  The currently drawing window depth; only draw when drawingWindowDepth == masterWindowDepth
  /// </summary>
  int drawingWindowLayer;

  /// <summary>
  /// Non-null while the level-up popup is up; DoLevelupSequence waits until the Next button sets it
  /// back to null.
  /// </summary>
  PlayerLevelDefinition postGameLevelupInfo;

  /// <summary>
  /// Slides the rotated play button; StartGameSequence moves it 500 units right before the round
  /// starts.
  /// </summary>
  Vector2 MainMenuOffset = new Vector2(0, 0);
  /// <summary>
  /// Horizontal slide offsets for the objectives and abilities panels; -1000 and 1000 put them off
  /// the left and right edges.
  /// </summary>
  float ObjectiveXOffset = 0;
  float AbilitiesXOffset = 0;
  uint MainMenuFocusIndex = 0;

  bool bPaused = false;

  /// <summary>
  /// Realtime until which input to UI elements is ignored
  /// </summary>
  float stateDebounce = 0;

  /// <summary>
  /// Popup flags; when several are set, OnGUI's if-chain gives input to email first, then full
  /// version, help, options, modal dialog, controller info and highlight.
  /// </summary>
  bool showingEmailPopup;
  bool showingFullVersionPopup;
  bool showingStatsSlideout;
  bool showingHelpScreen;
  bool showingOptionsPanel;
  bool showingObtaNoInfoPopup;

  string emailString = string.Empty;
  /// <summary>
  /// Email signup runs from WaitingForUserAction to WaitingForServer, then to Success or Fail; Fail
  /// shows the input again for a retry.
  /// </summary>
  enum EmailSignupState {WaitingForUserAction, WaitingForServer, Success, Fail};
  EmailSignupState mEmailState = EmailSignupState.WaitingForUserAction;

  /// <summary>
  /// Filled by DoModalDialog; coroutines poll showingModalDialog and read dialogResponse once the
  /// dialog closes.
  /// </summary>
  bool dialogResponse;
  string dialogMessage;
  string dialogTitle;
  bool showingModalDialog;
  bool dialogIsSingleButton;
  /// <summary>
  /// Switches the dialog to the Special button ids, which have no navigation links, so keys cannot
  /// move focus onto Yes.
  /// </summary>
  bool dialogRequiresMouseConfirm;
  /// <summary>
  /// Screen size in pixels at the last layout pass; Update re-runs NotifyResolutionChange when it
  /// differs.
  /// </summary>
  int mLastScreenWidth, mLastScreenHeight;
  /// <summary>
  /// Lets Update detect the player leaving fullscreen during a round, which pauses the game.
  /// </summary>
  bool mLastFullscreenSetting;

  bool showedVersionInfo = false;
  bool showedIntroDialogs = false;


  /// <summary>
  /// Spotlight overlay state: highlightPos and highlightSizePct are fractions of the safe region,
  /// and highlightTitle is drawn near the centre.
  /// </summary>
  bool showingHighlight = false;
  Vector2 highlightPos;
  float highlightSizePct;
  string highlightTitle;
  bool showHighlightButton = false;

  /// <summary>
  /// Until the stats panel has slid in, the play-again button shows no label and presses on it are
  /// ignored.
  /// </summary>
  bool bStatsScreenAllowRestart = false;

  /// <summary>
  /// Realtime before which another directional move is refused; set back to zero when the stick
  /// returns to the dead zone, so a new push moves at once.
  /// </summary>
  float menuDirDebounce;
  public const float menuInputDebounceTime = 0.3f;

  /// <summary>
  /// Must run before OnGUI or Update rely on mPlayer and mGameState. The button map is built before
  /// the first SetFocusedButton because focus is looked up in mButtonDefs, and
  /// NotifyResolutionChange needs mPlayer to place the logo.
  /// </summary>
  public void Init()
  {
    if(!Application.isPlaying)
      return;	

    mPlayer = this.gameObject.GetComponent<Player>();
    mGameState = GameState.Instance();

    NotifyResolutionChange();

    nDeathTipIndex = SaveGame.GetInt("death_tip_index", 0);

    SetupButtonMaps();
    SetFocusedButton(ID_LaunchScreenPlayModePrefix + 0);

    // Starts an asynchronous news request with this object as listener; results arrive later
    // through OnNewsRetrieved, OnNewsFailed and OnNewsLoadedImage.
    NewsFetcher.Get("http://news.game-studio.example/LatestNews/GetLatestNews.php", 10, this);

    // One marquee rect per game mode, each flagged with x = -1000 so DrawLaunchScreen measures it
    // the first time it is drawn.
    mLaunchScreenModeDescriptionRects = new Rect[mGameState.mAllGameTypes.Count];
    for (int i = 0; i < mLaunchScreenModeDescriptionRects.Length; ++i)
    {
      mLaunchScreenModeDescriptionRects[i].x = -1000;
    }
  }

  /// <summary>
  /// Registers every navigable control. After each id the four links give the neighbours reached
  /// for up, down, left and right, which matches the drawn layout: the email buttons sit left to
  /// right as Yes, Later, Never, and the game-mode buttons are stacked vertically.
  /// </summary>
  void SetupButtonMaps()
  {
    mButtonDefs = new ButtonCollection();

    int buttonIDIndex = 0;

    List<GameTypeInfo> modes = GameState.Instance().mAllGameTypes;

    for(buttonIDIndex = 0; buttonIDIndex < modes.Count; ++buttonIDIndex)
    {
      //Figure out the links
      string leftLink = (buttonIDIndex == 0)               ? null : ID_LaunchScreenPlayModePrefix+(buttonIDIndex-1);
      // The last mode's down link skips past Full Version straight to Options.
      string rightLink= (buttonIDIndex == modes.Count - 1) ? ID_LaunchScreenOptions : ID_LaunchScreenPlayModePrefix+(buttonIDIndex+1);
      mButtonDefs.AddButton(ID_LaunchScreenPlayModePrefix+buttonIDIndex, leftLink, rightLink,
        ID_LaunchScreenNewsItemPrefix+0,
        null);
    }

    // After the loop buttonIDIndex equals the mode count, so subtracting one names the last mode
    // button, which the bottom button row links up to.
    string leftLinkLauncScreenMode = ID_LaunchScreenPlayModePrefix+(buttonIDIndex-1);
    string rightLinkFullVersion = ID_LaunchScreenFullVersion;
    mButtonDefs.AddButton(ID_LaunchScreenFullVersion, leftLinkLauncScreenMode,
      null,
      ID_LaunchScreenNewsItemPrefix+0,
      ID_LaunchScreenOptions
      );

    string rightLinkQuitButton;

    // Web players get a fullscreen toggle in the slot where standalone builds show Quit; the
    // Options button's right link follows whichever one exists.
    if(Application.isWebPlayer)
    {
      rightLinkQuitButton = ID_LaunchScreenFullScreen;
      mButtonDefs.AddButton(ID_LaunchScreenFullScreen, leftLinkLauncScreenMode,
        null,
        ID_LaunchScreenOptions,
        null);
    }else
    {
      rightLinkQuitButton = ID_LaunchScreenExitGame;
      mButtonDefs.AddButton(ID_LaunchScreenExitGame, leftLinkLauncScreenMode,
        null,
        ID_LaunchScreenOptions,
        null);
    }

    mButtonDefs.AddButton(ID_LaunchScreenOptions, leftLinkLauncScreenMode,
      null,
      rightLinkFullVersion,
      rightLinkQuitButton
      );


    // Main menu: Back (the Exit id) sits top-left, with More Stats below it and Play to its right.
    string leftMainMenuPlay = ID_MainMenu_Exit;
    mButtonDefs.AddButton(ID_MainMenu_Exit, null, ID_StatsToggle, null, ID_MainMenu_Play);
    mButtonDefs.AddButton(ID_MainMenu_Play, ID_MainMenu_Exit, ID_AbilitySlotPrefix+0, ID_MainMenu_Exit, null);

    mButtonDefs.AddButton(ID_StatsToggle, leftMainMenuPlay, null, null, ID_MainMenu_Play);


    // Death menu: Main at top-left, More Stats below it, Play to the right, and ability slot 0
    // below Play.
    mButtonDefs.AddButton(ID_DeathMenu_Play, ID_DeathMenu_BackToMain, ID_AbilitySlotPrefix+0, ID_DeathMenuMoreStats, null);
    mButtonDefs.AddButton(ID_DeathMenuMoreStats, ID_DeathMenu_BackToMain, null, null, ID_DeathMenu_Play);
    mButtonDefs.AddButton(ID_DeathMenu_BackToMain, null, ID_DeathMenuMoreStats, null, ID_DeathMenu_Play);

    mButtonDefs.AddButton(ID_DialogYes, null, null, null, ID_DialogNo);
    mButtonDefs.AddButton(ID_DialogNo, null, null, ID_DialogYes, null);

    // The mouse-confirm dialog's buttons get no links, so once DoModalDialog focuses Special No,
    // the keyboard can only answer No.
    mButtonDefs.AddButton(ID_DialogSpecialYes, null, null, null, null);
    mButtonDefs.AddButton(ID_DialogSpecialNo, null, null, null, null);

    mButtonDefs.AddButton(ID_EmailYes,     null, null, null,       ID_EmailLater);
    mButtonDefs.AddButton(ID_EmailLater,   null, null, ID_EmailYes, ID_EmailNever);
    mButtonDefs.AddButton(ID_EmailNever,   null, null, ID_EmailLater, null);

    mButtonDefs.AddButton(ID_Options_MusicVol, null, ID_Options_FXVol, null, null);
    mButtonDefs.AddButton(ID_Options_FXVol, ID_Options_MusicVol, ID_Options_Done, null, null);
    mButtonDefs.AddButton(ID_Options_Done, ID_Options_FXVol, null, null, null);

    mButtonDefs.AddButton(ID_Help_Done, null, null, null, null);

    mButtonDefs.AddButton(ID_Pause_Resume, null, ID_Pause_Options, null, null);
    mButtonDefs.AddButton(ID_Pause_Options,  ID_Pause_Resume,  ID_Pause_Main, null, null);
    mButtonDefs.AddButton(ID_Pause_Main,   ID_Pause_Options,  ID_Pause_FullScreen, null, null);
    if(Application.isWebPlayer)
    {
      //Fullscreen exits the game on webplayers, so lets not let the player do it IN game
      mButtonDefs.AddButton(ID_Pause_FullScreen,   ID_Pause_Main,  null, null, null);
    }

    // Six ability slots laid out left to right; their up link ID_AutoPlay names no drawn button,
    // and SetState and DoEndGameSequence hand it to SetSpecialCaseTranslation with the current
    // screen's play button.
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+0, ID_AutoPlay, null, ID_StatsToggle, ID_AbilitySlotPrefix+1);
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+1, ID_AutoPlay, null, ID_AbilitySlotPrefix+0, ID_AbilitySlotPrefix+2);
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+2, ID_AutoPlay, null, ID_AbilitySlotPrefix+1, ID_AbilitySlotPrefix+3);
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+3, ID_AutoPlay, null, ID_AbilitySlotPrefix+2, ID_AbilitySlotPrefix+4);
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+4, ID_AutoPlay, null, ID_AbilitySlotPrefix+3, ID_AbilitySlotPrefix+5);
    mButtonDefs.AddButton(ID_AbilitySlotPrefix+5, ID_AutoPlay, null, ID_AbilitySlotPrefix+4, null);

    mButtonDefs.AddButton(ID_LevelupOK, null, null, null, null);
    mButtonDefs.AddButton(ID_HighlightOK, null, null, null, null);
  }

  /// <summary>
  /// Focus is only a ButtonInfo reference; OnGUI forwards its id to Unity's keyboard focus each
  /// pass, and DoButton compares against it to flash and select.
  /// </summary>
  void SetFocusedButton(string buttonID)
  {
    if(buttonID == null)
    {
      mCurrentFocusedButton = null;
      return;
    }

    mCurrentFocusedButton = mButtonDefs.FindButton(buttonID);
  }

  /// <summary>
  /// Picks the default control for the current situation: an open modal dialog wins, then the game
  /// state, then pause. When none applies, as in unpaused play, focus is cleared.
  /// </summary>
  void AutoSetFocusedButton()
  {
    string id=null;
    if(showingModalDialog)
    {
      id = ID_DialogYes;
    }else if(mGameState.mCurrentState == CurrentGameState.GS_IntroScreen)
    {
      id = ID_MainMenu_Play;
    }else if(mGameState.mCurrentState == CurrentGameState.GS_GameOver)
    {
      id = ID_DeathMenu_Play;
    }else if(mGameState.mCurrentState == CurrentGameState.GS_LaunchScreen)
    {
      id = ID_LaunchScreenPlayModePrefix+0;
    }else if(bPaused)
    {
      id = ID_Pause_Resume;
    }

    SetFocusedButton(id);
  }

  /// <summary>
  /// Force a GUI element to be focused by name. Only works if showingEmailPopup is false
  /// </summary>
  /// <param name='sControlname'>
  /// Unity's name for a control (what's specified in GUI.SetNextControlName(string name)).
  /// </param>
  public void FocusControl(string sControlname)
  {
    // While the email popup is open Unity's own focus is left alone so typing stays in the text
    // field, yet the name is still recorded, so KeyboardSelected keeps matching action presses to
    // the focused button.
    if(!showingEmailPopup)
      UnityEngine.GUI.FocusControl(sControlname);

    sFocusedControlName = sControlname;
  }
  private string sFocusedControlName;
  public string GetNameOfFocusedControl()
  {
    return sFocusedControlName;
  }

  public void SetFullscreen(bool fullscreen)
  {
    // Recorded before the switch so that a deliberate exit from fullscreen does not trip Update's
    // pause-on-fullscreen-exit check.
    mLastFullscreenSetting = fullscreen;

    Screen.fullScreen = fullscreen;
    if(fullscreen)
    {
      // Entering fullscreen uses the desktop's current resolution rather than the window size.
      Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
      Analytics.TrackPageView("GoFullscreen");
    }

    Application.runInBackground = false;

    NotifyResolutionChange();
  }

  /// <summary>
  /// Recomputes all layout for the current screen size. Every camera under the main camera, the
  /// main camera included, is letterboxed to 16:10, then the GUI scale makes the main viewport
  /// exactly 1280 units wide. Worked example at 1920x1080: the viewport width is 0.9, so the scale
  /// is 1920 * 0.9 / 1280 = 1.35, giving guiW 1422.2, guiH 800 and a safe region at x 71.1 sized
  /// 1281 x 801.
  /// </summary>
  public void NotifyResolutionChange()
  {
    // Setup main cam & hud view
    Camera[] childCams = UnityEngine.Camera.main.GetComponentsInChildren<Camera>(); 

    foreach(Camera child in childCams)
    {
      SetupLetterbox(child);
    }	

    Camera gameCam = UnityEngine.Camera.main;

    // Pixel sizes are stored before guiW and guiH are converted to GUI units, because Update
    // compares them with Screen.width and Screen.height.
    guiW = Screen.width;
    guiH = Screen.height;
    this.mLastScreenWidth = (int)guiW;
    this.mLastScreenHeight = (int)guiH;
    guiScaleFactor = guiW * gameCam.rect.width/1280f;
    guiW = guiW / guiScaleFactor;
    guiH = guiH / guiScaleFactor;
    // The extra unit on width and height covers the gap that rounding would otherwise leave at the
    // region's right and bottom edges.
    safeRegionRect = new Rect(gameCam.rect.x * guiW, gameCam.rect.y * guiH, gameCam.rect.width * guiW + 1, gameCam.rect.height * guiH + 1);


    // mSafeRegion takes the full screen width and the viewport's height fraction, centred
    // vertically, in pixels; with a 4:3 screen at 1024x768 the viewport height is 0.833, giving a
    // 640-pixel region starting at y 64.
    float viewW = UnityEngine.Camera.main.rect.height;
    float w = UnityEngine.Screen.width;
    float h = UnityEngine.Screen.height * viewW;

    float offsetX = (UnityEngine.Screen.width - w)/2.0f;
    float offsetY = (UnityEngine.Screen.height - h)/2.0f;

    mSafeRegion.x = offsetX;
    mSafeRegion.width = w;
    mSafeRegion.y = offsetY;
    mSafeRegion.height = h;

    if(mPlayer.obtaNoControl)
    {
      float logoH = 50;
      // Converts the inspector's logo offset from GUI units to pixels, measuring y up from the
      // bottom of the visible region and subtracting a fixed 50-pixel logo height.
      mPlayer.obtaNoControl.SetLogoPos(new Vector2(mObtaNoLogoPos.x * this.guiScaleFactor, -logoH + this.mSafeRegion.y + this.mSafeRegion.height - mObtaNoLogoPos.y * this.guiScaleFactor));
    }else
    {
      Debug.LogError("Error, couldn't update logo position becaue mPlayer.obtanocontrol was null :(");
    }
  }

  /// <summary>
  /// Whole-screen size in GUI units, letterbox bars included; the popup windows and floating text
  /// cover this area rather than the safe region.
  /// </summary>
  float guiW;
  float guiH;

  void SetupFadeTextures()
  {
  }

  /// <summary>
  /// Started by name so StopCoroutine can cancel a fade still running before the new one begins;
  /// starting by name passes a single argument, hence the ScreenFadeParms bundle.
  /// </summary>
  public void DoScreenFade(Color startColor, Color targetColor, float time)
  {
    StopCoroutine("DoScreenFade_Internal");
    StartCoroutine("DoScreenFade_Internal", new ScreenFadeParms(startColor, targetColor, time));
  }

  class ScreenFadeParms
  {
    public Color targetValue;
    public float lerpTime;
    public Color startValue;
    public ScreenFadeParms(Color startColor, Color targetColor, float LerpTime)
    {
      targetValue = targetColor;
      lerpTime = LerpTime;
      startValue = startColor;
    }
  }

  /// <summary>
  /// Eases mFadeColor from start to target with smoothstep. Worked example with a 1 s fade: after
  /// 0.25 s the linear fraction is 0.25, and smoothstep gives 3(0.25)^2 - 2(0.25)^3 = 0.156. A zero
  /// time skips the loop and sets the target at once.
  /// </summary>
  IEnumerator DoScreenFade_Internal(ScreenFadeParms parms)
  {
    mFadeColor = parms.startValue;
    float time = parms.lerpTime;
    float timeLeft = time;

    while(timeLeft > 0)
    {
      timeLeft = Mathf.Max(0, timeLeft-Time.deltaTime);
      float pct = (time-timeLeft)/time;
      //smoothstep pct
      pct = Mathf.SmoothStep(0,1,pct);
      mFadeColor = Color.Lerp(parms.startValue, parms.targetValue, pct);

      yield return new WaitForEndOfFrame();
    }

    mFadeColor = parms.targetValue;

  }

  /// <summary>
  /// Fits the camera viewport to a 16:10 area. A narrower screen gets bars above and below: 4:3
  /// gives 1.333 / 1.6 = 0.833 of the height, starting at y 0.083. A wider screen gets bars at the
  /// sides: 16:9 gives a width of 1 / 1.111 = 0.9, starting at x 0.05.
  /// </summary>
  void SetupLetterbox(Camera camera)
  {
    //Target aspect is 1.6
    var targetAspect = 16.0f / 10.0f;

    var screenAspect = (float)Screen.width /
      (float)Screen.height;

    var scaleHeight = screenAspect / targetAspect;

    if (scaleHeight < 1.0f) //Only scale if scale height is less than 1, otherwise we'd be scaling up our camera rect!
    {  
      Rect rect = camera.rect;

      rect.width = 1.0f;
      rect.height = scaleHeight;
      rect.x = 0;
      rect.y = (1.0f - scaleHeight) / 2;

      camera.rect = rect; 

    }else
    {
      float scaleWidth = 1.0f / scaleHeight;

      Rect rect = camera.rect;

      rect.width = scaleWidth;
      rect.height = 1f;
      rect.x = (1.0f - scaleWidth) / 2;
      rect.y = 0;

      camera.rect = rect;
    }
  }

  /// <summary>
  /// Lets a coroutine block until DrawModalDialog clears showingModalDialog, checking once per
  /// frame.
  /// </summary>
  IEnumerator WaitForDialogClose()
  {
    while(showingModalDialog)
    {
      yield return new WaitForEndOfFrame();
    }
  }

  /// <summary>
  /// Runs once per session from SetState. The dialogs are shown one after another, each waiting for
  /// the previous one to close, and the update check is started last without waiting for it.
  /// </summary>
  IEnumerator DoIntroDialogs()
  {
    if (!UnityEngine.Application.isWebPlayer && !UnityEngine.Application.isEditor)
    {
      DoModalDialog("Warning", "Oops, this is a standalone build with #DEMO On!", true);
      yield return StartCoroutine( WaitForDialogClose() );
    }

    if(SaveGame.isNewVersion)
    {
      yield return StartCoroutine(DoLatestNews());
    }

    StartCoroutine(CheckForNewVersion());
  }

  /// <summary>
  /// Polls every 0.1 s until GameState reports that the version check has finished, then offers the
  /// download page through a yes/no dialog.
  /// </summary>
  IEnumerator CheckForNewVersion()
  {
    while(!mGameState.bFinishedVersionCheck)
    {
      yield return new WaitForSeconds(0.1f);
    }

    if(mGameState.bNewVersionAvailable)
    {
      DoModalDialog("Update!", "There is a new version available for download. Would you like to go get it?");
      while(showingModalDialog)
      {
        yield return new WaitForEndOfFrame();
      }

      if(dialogResponse)
      {
        DoOpenURL("http://www.game-studio.example/racethesun/download/");
      }

    }
  }

  /// <summary>
  /// Resetting stateDebounce means DoButton ignores any press stamped at the moment of the state
  /// change. Each branch sets up focus and transitions for its screen, and the shared tail hides
  /// the stats slideout and shows the controller logo only on the launch screen.
  /// </summary>
  public void SetState(CurrentGameState state)
  {
    stateDebounce = Time.realtimeSinceStartup;
    if(state == CurrentGameState.GS_LaunchScreen)
    {
      SetFocusedButton(ID_LaunchScreenPlayModePrefix+0);


      if(!showedIntroDialogs)
      {
        showedIntroDialogs = true;
        StartCoroutine(DoIntroDialogs());
      }

      // The launch screen fades in from white every time it is entered, while the intro dialogs
      // appear only the first time.
      StartCoroutine(DoIntroFade());
    }
    if(state == CurrentGameState.GS_IntroScreen)
    {
      MainMenuOffset = new Vector2(0,0);

      //Do an intro fade FC - fade out from white
      StartCoroutine(DoIntroFade());
      SetPaused(false);


      // Directs ID_AutoPlay, the up link of the ability slots, to this screen's Play button.
      mButtonDefs.SetSpecialCaseTranslation(ID_AutoPlay, ID_MainMenu_Play);

      // An open dialog keeps its own focus; stealing it here would let the action key press Play
      // behind the dialog.
      if(!showingModalDialog)
      {
        SetFocusedButton(ID_MainMenu_Play);
      }
    }
    if(state == CurrentGameState.GS_GameOver)
    {
      postGameDrawStats = false;
      // Both panels are pushed off-screen; DoEndGameSequence later slides them back in to x offset
      // 0.
      AbilitiesXOffset = 1000;
      ObjectiveXOffset = -1000;

      // On the web player, when the portal connection reports connected, the round's score, tris
      // collected and max multiplier are submitted as stats.
      if(Application.isWebPlayer && Kongregate.isConnected)
      {
        Kongregate.SubmitStat("Highscore", (int)mPlayer.Score());
        Kongregate.SubmitStat("MaxTris", mPlayer.LastRoundCoinsCollected());
        Kongregate.SubmitStat("MaxMultiplier", mPlayer.LastRoundMaxMultiplier());
      }
    }
    if(state == CurrentGameState.GS_Playing)
    {
      SetPaused(false);
      // Clearing focus stops HandleDirectionalInput from treating steering input as menu
      // navigation.
      SetFocusedButton(null);
    }

    showingStatsSlideout = false;
    mPlayer.obtaNoControl.UpdateControlMode();
    mPlayer.obtaNoControl.SetLogoVisible(state == CurrentGameState.GS_LaunchScreen);
  }

  public void PlayerCameToRest()
  {
    // Triggers the whole end-of-round flow once the player has stopped after dying.
    StartCoroutine(DoEndGameSequence());
  }

  /// <summary>
  /// Holds a solid white overlay for 0.5 s (fading white to white), then fades its alpha to zero
  /// over 1 s; each DoScreenFade call cancels the fade before it.
  /// </summary>
  IEnumerator DoIntroFade()
  {
    //First, set fade color to white and fade to nothing
    DoScreenFade(Color.white, Color.white, 0.5f);
    yield return new WaitForSeconds(0.5f);
    DoScreenFade(Color.white, new Color(1,1,1,0), 1);
  }

  /// <summary>
  /// Shows the version notes from the string table in a single-button dialog and returns when it is
  /// closed.
  /// </summary>
  IEnumerator DoLatestNews()
  {
    string versionInfo = StringManager.GetString("version_info_demo");
    DoModalDialog("New Version!", versionInfo, true);
    //Wait for input
    while(showingModalDialog)
    {
      yield return new WaitForEndOfFrame();
    }
  }

  /// <summary>
  /// Handles all end game sequences, including saving and loading stats
  /// </summary>
  /// <returns>
  /// The end game sequence.
  /// </returns>
  IEnumerator DoEndGameSequence()
  {
    // Runs in order: pick and persist a death tip, handle any level-up, show the objectives hint,
    // wait 1 s, slide the stats panel in over 0.5 s, allow restart, then slide objectives and
    // abilities back in.
    mButtonDefs.SetSpecialCaseTranslation(ID_AutoPlay, ID_DeathMenu_Play);
    SetFocusedButton(ID_DeathMenu_Play);
    //First, try getting a tip (sequential)
    while((deathTip=StringManager.GetString("death_tip_"+nDeathTipIndex)) == null)
    {
      //We couldn't get a tip, this probably means that we're at the end of the data. Set to the 0th index
      nDeathTipIndex = 0;
    }
    nDeathTipIndex++;
    SaveGame.SetInt("death_tip_index", nDeathTipIndex);


    // Parks the panel two screen heights above the top so it starts fully hidden before the lerp.
    PostGameStatsPos = new Vector2(0, -Screen.height*2);

    bStatsScreenAllowRestart = false;
    postGameDrawStats = false;
    flashCompletedObjectives = true;
    yield return StartCoroutine( DoLevelupSequence() );

    //Check if we should do the objective hint 
    yield return StartCoroutine( DoObjectivesHint() );

    yield return new WaitForSeconds(1f);

    postGameDrawStats = true;

    //Lerp game stats into position
    Vector2 startPos = PostGameStatsPos;
    Vector2 endPos = Vector2.zero;
    float lerpInTime = 0.5f;
    float timeLeft = lerpInTime;
    // Linear slide: after 0.25 s the panel is halfway between its parked spot and zero.
    while(timeLeft > 0)
    {
      timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0);
      PostGameStatsPos = Vector2.Lerp(startPos, endPos, (lerpInTime-timeLeft)/lerpInTime);
      yield return new WaitForEndOfFrame();
    }

    bStatsScreenAllowRestart = true;

    float objectivesLerpTime = 1;
    // If a hint highlight is up the panels snap back in 0.1 s with no delay; otherwise they wait 1
    // s and slide over 1 s.
    if(showingHighlight)
    {
      objectivesLerpTime = 0.1f;
    }else
    {
      yield return new WaitForSeconds(1f);
    }
    flashCompletedObjectives = false;
    StartCoroutine(LerpObjectiveOffset(0, objectivesLerpTime));
    StartCoroutine(LerpAbilitiesOffset(0, objectivesLerpTime));
  }

  /// <summary>
  /// Runs only for a level 1 player who has played at least two rounds, and at most once per
  /// session because showedObjectivesHint is a plain field.
  /// </summary>
  IEnumerator DoObjectivesHint()
  {
    int roundsPlayed = mPlayer.mStatsTemplate.GetStat(mPlayer.Stats(), PlayerStatType.RoundsPlayed);
    if(mPlayer.Stats().Level > 1 || showedObjectivesHint || roundsPlayed < 2)
    {
      yield break;
    }

    // Spotlights the objectives panel near the bottom-left at half the screen size, with a dismiss
    // button.
    DoHighlight(new Vector2(0.1f, 0.9f), 0.5f, true, "Complete objectives to level up.\nNew levels unlock new pickups, special abilities, and other awesome features!");

    while(showingHighlight)
    {
      yield return new WaitForEndOfFrame();
    }

    showedObjectivesHint = true;
  }

  /// <summary>
  /// The highlight has no dismiss button; it stays until the Magnet ability is active, with focus
  /// placed on the first ability slot so the action key can select it.
  /// </summary>
  IEnumerator DoAssignAbilitiesHint()
  {
    yield return new WaitForSeconds(0.75f);
    DoHighlight(new Vector2(0.8f, 1), 0.6f, false, "Select the Magnet ability to activate it.\n (Click the icon or use the [Action] button)");

    SetFocusedButton(ID_AbilitySlotPrefix+0);

    while(!mPlayer.mStatsTemplate.IsAbilityActive(mPlayer.Stats(), ItemID.Ability_Magnet))
    {
      yield return new WaitForEndOfFrame();
    }

    EndHighlight();
  }

  /// <summary>
  /// Clears the spotlight and moves focus back to the default control for the current screen.
  /// </summary>
  void EndHighlight()
  {
    showingHighlight = false;
    AutoSetFocusedButton();
  }

  /// <summary>
  /// When a level-up is pending, the objectives stay visible for 1 s, slide off to the left, then
  /// the level is applied and saved and the popup waits for Next. Without a level-up the stats are
  /// only saved.
  /// </summary>
  IEnumerator DoLevelupSequence()
  {
    mPlayer.mStatsTemplate.DoEndRoundCheckLevelUp(mPlayer.Stats());
    if(mPlayer.Stats().mPendingLevelup)
    {
      ObjectiveXOffset = 0;
      yield return new WaitForSeconds(1f);
      yield return StartCoroutine( LerpObjectiveOffset(-1000, 1f) );
      mPlayer.mStatsTemplate.DoLevelup(mPlayer.Stats());
      mPlayer.mStatsTemplate.SaveToDisk(mPlayer.Stats());
      flashCompletedObjectives = false;

      // Level has already been incremented by DoLevelup here, so for a player now at level 3 this
      // asks for definition index 1.
      postGameLevelupInfo = mPlayer.mStatsTemplate.GetLevelDef(mPlayer.Stats(), mPlayer.Stats().Level-2);

      SetFocusedButton(ID_LevelupOK);

      while(postGameLevelupInfo != null)
      {
        yield return new WaitForEndOfFrame();
      }
      AutoSetFocusedButton();


      // Level 4 is where DrawAbilitySelection starts drawing (Level > 3), so the ability hint is
      // started then.
      if(mPlayer.Stats().Level == 4)
      {
        StartCoroutine(DoAssignAbilitiesHint());
      }
    }else
    {
      mPlayer.mStatsTemplate.SaveToDisk(mPlayer.Stats());
    }

    // Submits the level reached as a stat whether or not a level-up happened.
    Kongregate.SubmitStat("LevelAchieved", mPlayer.Stats().Level);
    yield return null;
  }

  /// <summary>
  /// Smoothsteps the objectives offset from its current value; the last iteration lands exactly on
  /// endVal because timeLeft is clamped to zero, so no final assignment is needed.
  /// </summary>
  IEnumerator LerpObjectiveOffset(float endVal, float time)
  {
    float startX = ObjectiveXOffset;
    float timeLeft = time;
    while(timeLeft > 0)
    {
      timeLeft = Mathf.Max(0, timeLeft-Time.deltaTime);
      float pct = (time-timeLeft)/time;
      ObjectiveXOffset = Mathf.SmoothStep(startX, endVal, pct);

      yield return new WaitForEndOfFrame();
    }
    yield break;
  }

  /// <summary>
  /// Same easing as LerpObjectiveOffset, applied to the abilities panel offset.
  /// </summary>
  IEnumerator LerpAbilitiesOffset(float endVal, float time)
  {
    float startX = AbilitiesXOffset;
    float timeLeft = time;
    while(timeLeft > 0)
    {
      timeLeft = Mathf.Max(0, timeLeft-Time.deltaTime);
      float pct = (time-timeLeft)/time;
      AbilitiesXOffset = Mathf.SmoothStep(startX, endVal, pct);

      yield return new WaitForEndOfFrame();
    }
    yield break;
  }

  public void NotifyPlayerHitStart()
  {
    // Same slide-out and round start as clicking the main menu's Play button.
    StartCoroutine(StartGameSequence());	
  }

  /// <summary>
  /// The email signup popup may take the place of the restart: it opens when GameState asks for it,
  /// is not already open and the phone controller is not connected. The method then returns, so the
  /// player has to press restart again after closing the popup.
  /// </summary>
  public void NotifyPlayerWantsRestart()
  {
    bool grantEmailPopup = !showingEmailPopup && GameState.Instance().ShouldShowEmailSubscriptionPopup();
    if(mPlayer.obtaNoControl.currentState == ObtaNo.IO.ConnectionState.Connected)
    {
      grantEmailPopup = false;
    }

    if(grantEmailPopup)
    {
      showingEmailPopup = true;
      SetFocusedButton(ID_EmailYes);
      return;
    }

    GameState.Instance().NotifyPlayerRestart();
  }

  /// <summary>
  /// Override unity's 'OnGUI' function to draw buttons and other GUI items
  /// </summary>
  public void OnGUI()
  {
    // Everything up to EndGroup is clipped to the letterboxed region, and coordinates start at its
    // corner.
    GUI.BeginGroup(safeRegionRect);

    GUI.depth = 1;

    //Setup window layering
    float screenH = safeRegionRect.height;
    // Only the layer chosen here accepts button presses, since DoButton compares it with the layer
    // being drawn; this ordering sets the popup priority.
    if(showingEmailPopup)
    {
      masterWindowLayer = WINDOW_ID_EMAILPOPUP;
    }else if(showingFullVersionPopup)
    {
      masterWindowLayer = WINDOW_ID_FULLVERSION_POPUP;
    }else if(showingHelpScreen)
    {
      masterWindowLayer = WINDOW_ID_HELP;
    }else if(showingOptionsPanel)
    {
      masterWindowLayer = WINDOW_ID_OPTIONSPANEL;
    }else if(showingModalDialog)
    {
      masterWindowLayer = WINDOW_ID_MODALDIALOG;
    }else if(showingObtaNoInfoPopup)
    {
      masterWindowLayer = WINDOW_ID_OBTANOINFO;
    }else if(showingHighlight)
    {
      masterWindowLayer = WINDOW_ID_HIGHTLIGHTOVERLAY;
    }else if(mGameState && mGameState.mCurrentState == CurrentGameState.GS_LaunchScreen)
    {
      masterWindowLayer = WINDOW_ID_LAUNCHSCREEN;
    }else
    {
      masterWindowLayer = WINDOW_ID_DEFAULT;
    }

    // Reapplied every pass so Unity's keyboard focus follows mCurrentFocusedButton; FocusControl
    // also records the name that KeyboardSelected checks.
    if(mCurrentFocusedButton != null)
    {
      FocusControl(mCurrentFocusedButton.id);
    }


    //Take screen coords, translate into safe region space, invert Y
    mousePosGUI = Input.mousePosition;
    mousePosGUI.x = mousePosGUI.x/guiScaleFactor;
    mousePosGUI.y = mousePosGUI.y/guiScaleFactor;
    mousePosGUI.x -= safeRegionRect.x;
    mousePosGUI.y -= safeRegionRect.y;
    mousePosGUI.y = screenH - mousePosGUI.y;

    GUI.skin = this.mHUDGuiSKin;
    CurrentGameState state = CurrentGameState.GS_LaunchScreen;
    if(mGameState)
      state = mGameState.mCurrentState;

    // The scale matrix makes every draw call below work in 1280-unit-wide GUI coordinates.
    GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(this.guiScaleFactor, this.guiScaleFactor, 1));
    // Default layer for the state screens; draw methods that act as layers set their own id and
    // restore this one when they finish.
    drawingWindowLayer = WINDOW_ID_DEFAULT;
    if(guiEnabled)
    {
      switch(state)
      {
        case CurrentGameState.GS_LaunchScreen:
          DrawLaunchScreen(safeRegionRect.width, safeRegionRect.height);
        break;
        case CurrentGameState.GS_IntroScreen:
          DrawMainMenu(safeRegionRect.width, safeRegionRect.height);
        break;
        case CurrentGameState.GS_GameOver:
          DrawObjectives(safeRegionRect.width, safeRegionRect.height);
          DrawAllAbilities(safeRegionRect.width, safeRegionRect.height, guiScaleFactor, true);
          if(postGameDrawStats)
          {
            DrawGameOverScreen(safeRegionRect.width, safeRegionRect.height);
          }
          if(postGameLevelupInfo != null)
          {
            DrawLevelupInfo(safeRegionRect.width, safeRegionRect.height);
          }
        break;
        case CurrentGameState.GS_Playing:
          DrawInGameHUD(safeRegionRect.width, safeRegionRect.height);
        break;
        case CurrentGameState.GS_EditMode:
          WorldEditor  editor = mGameState.GetComponent<WorldEditor>();
          if(editor)
          {
            editor.DrawEditorGui(safeRegionRect.width, safeRegionRect.height);
          }
        break;
      }		
    }	

    // Floating text uses the whole-screen GUI size, not the safe region.
    DrawFloatingText(guiW, guiH);

    if(showingEmailPopup)
    {
      DrawEmailPopup(safeRegionRect.width, safeRegionRect.height);
    }

    // The modal dialog and controller info share window id 1, so both are not expected to be open
    // together; each window is focused and raised on every pass.
    if(showingModalDialog)
    {
      GUI.Window (1, new Rect(0,0,guiW, guiH), DrawModalDialog, "");
      GUI.FocusWindow(1);
      GUI.BringWindowToFront(1);
    }

    if(showingObtaNoInfoPopup)
    {
      GUI.Window (1, new Rect(0,0,guiW, guiH), DrawObtaNoInfoDialog, "");
      GUI.FocusWindow(1);
      GUI.BringWindowToFront(1);
    }

    if(showingOptionsPanel)
    {
      GUI.Window (2, new Rect(0,0,guiW, guiH), DrawOptionsPanel, "");
      GUI.FocusWindow(2);
      GUI.BringWindowToFront(2);
    }

    if(showingFullVersionPopup)
    {
      GUI.Window(3, new Rect(0,0,guiW, guiH), DrawFullVersionInfo, "");
      GUI.FocusWindow(3);
      GUI.BringWindowToFront(3);
    }

    if(showingHighlight)
    {
      DrawHighlight(safeRegionRect.width, safeRegionRect.height);
    }

    GUI.EndGroup();

    // Drawn after the group ends so the fade covers everything else drawn this pass.
    if(mFadeColor.a != 0)
    {
      Color cachedColor = GUI.color;
      GUI.color = mFadeColor;
      GUI.DrawTexture(new Rect(0,0,safeRegionRect.width, safeRegionRect.height), mFadeWhite);
      GUI.color = cachedColor;
    }

  }

  /// <summary>
  /// Opening puts focus on Done; closing returns focus to whatever AutoSetFocusedButton picks for
  /// the current screen.
  /// </summary>
  void ToggleOptionsPanel(bool optionsPanelOn)
  {
    showingOptionsPanel = optionsPanelOn;
    if(optionsPanelOn)
    {
      SetFocusedButton(ID_Options_Done);
    }else
    {
      AutoSetFocusedButton();
    }
  }

  /// <summary>
  /// Opens the full-version popup with focus on its first button, which reuses ID_DialogYes.
  /// </summary>
  void ShowFullVersionInfo()
  {
    showingFullVersionPopup = true;
    Analytics.TrackPageView("FullVersionInfoButton");

    SetFocusedButton(ID_DialogYes);
  }

  /// <summary>
  /// Draws a dimmed full-screen mask with a pulsing hole over highlightPos. The mask rect is
  /// square, twice the screen width on each side, because lessDim reduces to screenW * 2. Texture
  /// coordinates zoom the hole texture so its size tracks highlightSizePct: a size of 0.5 becomes
  /// 0.25 after the zoom, the texture scale becomes 4, and the UV rect is (-1.5, -1.5, 4, 4).
  /// </summary>
  void DrawHighlight(float screenW, float screenH)
  {
    drawingWindowLayer = WINDOW_ID_HIGHTLIGHTOVERLAY;
    float screenCenterW = screenW/2;
    float screenCenterH = screenH/2;

    float zoomFactor = 2;
    Vector2 widgetCenter = new Vector2(highlightPos.x*screenW, highlightPos.y *screenH);
    // Pulses the hole by ±3% at 3 radians per second.
    float size = highlightSizePct * (1+Mathf.Sin(Time.time*3)*.03f);
    size = size / zoomFactor;

    float biggerDimensionVal = screenW * zoomFactor;
    float lessDim = screenH * (screenW/screenH) * zoomFactor;
    Rect mainRect = new Rect(widgetCenter.x - biggerDimensionVal/2, widgetCenter.y - lessDim/2, biggerDimensionVal, lessDim);

    //Second, create the transparent mask
    float innerCircleTexScale = 1.0f/size;
    GUI.color = new Color(0.2f, 0.2f, 0.2f, 0.9f);
    GUI.DrawTextureWithTexCoords(mainRect, mHighlightTex, new Rect(-innerCircleTexScale/2+0.5f, -innerCircleTexScale/2+0.5f, innerCircleTexScale, innerCircleTexScale));
    GUI.color = Color.white;

    //And text
    if(highlightTitle != null)
    {
      // The text sits at a fixed place near the centre, wherever the spotlight is.
      GUI.Label(new Rect(screenW/2-250, screenH/2-200, 500, 200), highlightTitle);
    }

    //Ok button
    if(showHighlightButton)
    {
      if(DoButton(new Rect(screenCenterW-100, screenCenterH, 200, 50), "Got it!", "MenuButtonSmall", ID_HighlightOK))
      {
        EndHighlight();
      }
    }

    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Without a dismiss button the caller has to call EndHighlight itself, as DoAssignAbilitiesHint
  /// does.
  /// </summary>
  void DoHighlight(Vector2 posPct, float screenSizePct, bool showDismissButton, string text)
  {
    showingHighlight = true;
    showHighlightButton = showDismissButton;

    highlightPos = posPct;
    highlightSizePct = screenSizePct;
    highlightTitle = text;
    if(showDismissButton)
    {
      SetFocusedButton(ID_HighlightOK);
    }
  }

  /// <summary>
  /// The Play button is drawn under a matrix rotated -9.5° about the GUI origin, with the same
  /// scale, and the matrix is restored before the other buttons so only Play is tilted.
  /// </summary>
  void DrawMainMenu(float screenW, float screenH)
  {
    //Needed to draw the rotated play button
    Matrix4x4 oldMatrix = GUI.matrix;
    GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-9.5f, Vector3.forward), new Vector3(this.guiScaleFactor, this.guiScaleFactor, 1));
    // MainMenuOffset slides Play to the right during StartGameSequence.
    Rect playButton = new Rect(MainMenuOffset.x+685, MainMenuOffset.y+360, 400, 100);
    //Perform main menu custom layout here
    if(DoButton(playButton, "PLAY", "MenuButton", ID_MainMenu_Play))
    {
      StartCoroutine(StartGameSequence());
    }

    GUI.matrix = oldMatrix;

    //Draw the back button
    if(DoButton(new Rect(-35, 0, 150, 70), "Back", "MenuButtonSmall", ID_MainMenu_Exit))
    {
      mGameState.GotoLaunchScreen();
    }

    DrawObjectives(screenW, screenH);
    DrawAllAbilities(screenW, screenH, guiScaleFactor, true);

    if(showingHelpScreen)
    {
      GUI.Window(4, new Rect(0,0,guiW, guiH), DrawHelpScreen, "");
      GUI.FocusWindow(4);
      GUI.BringWindowToFront(4);
    }

    GUI.matrix = oldMatrix;
  }

  #region news_listener_implementation
  /// <summary>
  /// Replaces the news list and registers one navigation entry per item: up and down chain the
  /// items, there is no left link, and right leads to the first game mode.
  /// </summary>
  public void OnNewsRetrieved(List<NewsItem> newsItems)
  {
    mLoadedNewsItems    = newsItems;

    for(int idx = 0; idx < newsItems.Count; ++idx)
    {
      string leftNewsItemLink  = (idx == 0) ? null : ID_LaunchScreenNewsItemPrefix+(idx-1);
      string rightNewsItemLink = (idx == newsItems.Count-1) ? null : ID_LaunchScreenNewsItemPrefix+(idx+1);
      mButtonDefs.AddButton(ID_LaunchScreenNewsItemPrefix+idx, leftNewsItemLink, rightNewsItemLink, null, ID_LaunchScreenPlayModePrefix+0);
    }

    // Set after the buttons exist, so the placeholder text only changes once the list is ready.
    mRemoteNewsState    = NewsState.Retreived;
  }

  public void OnNewsFailed(String errorCode)
  {
    mRemoteNewsState    = NewsState.Failed;
  }

  public void OnNewsLoadedImage(Int32 newsItemIndex, Texture2D image)
  {
    // Images for indexes beyond the current list are dropped; items without an image keep showing
    // mDefaultNewsItemImage.
    if(mLoadedNewsItems != null && mLoadedNewsItems.Count > newsItemIndex)
    {
      mLoadedNewsItems[newsItemIndex].texture = image;
    }
  }
  #endregion

  /// <summary>
  /// Draws the launch screen as one layer: mode buttons with scrolling descriptions on the right, a
  /// row of small buttons below them and the news column. Hover and click on news are only accepted
  /// while this layer is on top.
  /// </summary>
  void DrawLaunchScreen(float w, float h)
  {
    drawingWindowLayer = WINDOW_ID_LAUNCHSCREEN;
    //Draw background
    GUI.color = Color.black;
    // One extra unit on each side keeps the black backdrop from leaving a seam at the region's
    // edge.
    GUI.DrawTexture(new Rect(0, 0, w+1, h+1), mFadeWhite);
    GUI.color = Color.white;
    if(mLaunchScreenTex)
    {
      GUI.DrawTexture(new Rect(0, 0, w, h*0.40f), mLaunchScreenTex, ScaleMode.ScaleToFit);
    }

    //Draw menu options right-aligned
    Rect btnPos = new Rect(w-500, 250, 600, 125);
    int gameModeIndex = 0;
    foreach(GameTypeInfo info in GameState.Instance().mAllGameTypes)
    {
      if(DoButton(btnPos, info.name, "LaunchScreenModeBtn", ID_LaunchScreenPlayModePrefix+gameModeIndex))
      {
        if(gameModeIndex == 0)
        {
          GameState.Instance().NotifyPlayerMainMenu();
        }else
        {
          ShowFullVersionInfo();
        }
      }

      // Each description scrolls left at 50 units per second inside a 500-unit-wide clipped group
      // under its button and wraps back to x 500 once it has fully left on the left. Worked
      // example: an 800-unit description needs (500 + 800) / 50 = 26 s per pass.
      float stringX = 500;

      if(mLaunchScreenModeDescriptionRects[gameModeIndex].x == -1000)
      {
        Vector2 size = GUI.skin.FindStyle("GameModeDesc").CalcSize(new GUIContent(info.description));
        mLaunchScreenModeDescriptionRects[gameModeIndex].width = size.x;
        mLaunchScreenModeDescriptionRects[gameModeIndex].height = size.y;
        mLaunchScreenModeDescriptionRects[gameModeIndex].x = stringX;
        mLaunchScreenModeDescriptionRects[gameModeIndex].y = 0;
      }

      float stringWidth = mLaunchScreenModeDescriptionRects[gameModeIndex].width;
      mLaunchScreenModeDescriptionRects[gameModeIndex].x -= Time.deltaTime*50;
      if(mLaunchScreenModeDescriptionRects[gameModeIndex].x < -stringWidth)
      {
        mLaunchScreenModeDescriptionRects[gameModeIndex].x = stringX;
      }

      GUI.BeginGroup(new Rect(w-stringX, btnPos.y+80, stringX, 50));
      GUI.Label(mLaunchScreenModeDescriptionRects[gameModeIndex], info.description, "GameModeDesc");
      GUI.EndGroup();

      btnPos.y += 200;
      gameModeIndex++;
    }

    //Draw LaunchScreen specific buttons
    float buttonSpace = 150;
    GUI.color = Color.gray;
    GUI.Label(new Rect(w-565, 710, 800, 100), string.Empty, "ButtonRowBG");
    GUI.color = Color.white;
    Rect newFullVersionBtnPos = new Rect(w-500, 730, 190, 50);
    if(DoButton(newFullVersionBtnPos, "Full Version", "MenuButtonSmall", ID_LaunchScreenFullVersion))
    {
      ShowFullVersionInfo();
    }
    newFullVersionBtnPos.x += buttonSpace;

    if(DoButton(newFullVersionBtnPos, "Options", "MenuButtonSmall", ID_LaunchScreenOptions))
    {
      ToggleOptionsPanel(true);
    }

    newFullVersionBtnPos.x += buttonSpace;
    if(!Application.isWebPlayer)
    {
      if(DoButton(newFullVersionBtnPos, "Quit", "MenuButtonSmall", ID_LaunchScreenExitGame))
      {
        StartCoroutine(DoQuitGameDialog());
      }
    }else
    {
      DrawFullscreenButton(newFullVersionBtnPos, ID_LaunchScreenFullScreen);
    }

    //Scrolling news items
    bool mouseOverNewsArea = mLaunchScreenNewsAreaRect.Contains(mousePosGUI) && masterWindowLayer == WINDOW_ID_LAUNCHSCREEN;

    float newsY = 0;
    // Each story is 45% of the news area's height. Worked example with a 600-unit area: storyH
    // 270, picture 190 high (270 - 30 - 50) and 253.3 wide at 4:3, with the text to its right.
    float storyH = mLaunchScreenNewsAreaRect.height*0.45f;

    float pictureBorder = 15;
    float titleH = 50;
    float titleBorderH = 30;
    float titleW = mLaunchScreenNewsAreaRect.width - 30;

    //Pic size is 4:3
    float picH = storyH-(pictureBorder*2)-titleH;
    float picW = picH*1.3333f;

    //Text area = TotalWidth-picWidth-(pictureborder/2)
    float textH = picH;
    float textX = picW+(pictureBorder/2);
    float textW = titleW-textX;

    // The scrollable content is always twice the area's height, however many items there are.
    mLaunchScreenNewsScrolPos = GUI.BeginScrollView(mLaunchScreenNewsAreaRect, mLaunchScreenNewsScrolPos, new Rect(0, 0, mLaunchScreenNewsAreaRect.width-32, mLaunchScreenNewsAreaRect.height*2));
    int newsItemIndex = 0;
    foreach(NewsItem item in mLoadedNewsItems)
    {
      // Built in the outer GUI space (area origin plus row offset, minus scroll) so it can be
      // hit-tested against mousePosGUI, while the drawing below uses scroll-view-local
      // coordinates.
      Rect itemRec = new Rect(mLaunchScreenNewsAreaRect.x, mLaunchScreenNewsAreaRect.y + newsY - mLaunchScreenNewsScrolPos.y, titleW, storyH);

      bool mouseInItemArea = mouseOverNewsArea && itemRec.Contains(mousePosGUI);
      bool keyboardSelected = mCurrentFocusedButton.id == ID_LaunchScreenNewsItemPrefix+newsItemIndex;
      if(mouseInItemArea || keyboardSelected)
      {
        GUI.color = Color.white;
        GUI.contentColor = Color.white;
        // Only absolute http or https links are opened; other clickURL values keep the item
        // highlighted but do nothing.
        if(item.clickURL != null && item.clickURL.Length > 0 && IsWebURL(item.clickURL))
        {
          // Requiring both the input state and a mouseDown event makes a click open the link once,
          // rather than on each of the several OnGUI passes in the same frame.
          bool mouseSelected = mouseInItemArea && Input.GetMouseButtonDown(0) && Event.current.type == EventType.mouseDown;
          bool selectedViaKeyboard = keyboardSelected && bPendingActionPress;
          if( mouseSelected || selectedViaKeyboard)
          {
            DoOpenURL(item.clickURL);
            Analytics.TrackPageView("LatestNewsItem/"+item.iD+"/("+item.clickURL+")");
          }
        }
      }else
      {
        GUI.color = mLaunchScreenUnselectedNewsColor;
        GUI.contentColor = mLaunchScreenUnselectedNewsColor;
      }

      Rect titleRect = new Rect(0, newsY, titleW, titleH);
      GUI.Label(titleRect, item.title, "NewsItemHeader");

      Rect borderRect = new Rect(0, newsY+titleH, titleW, 1);
      GUI.DrawTexture(borderRect, mFadeWhite);

      Rect picRect = new Rect(0, newsY+pictureBorder+titleH, picW, picH);
      Texture itemTex = item.texture != null ? item.texture : mDefaultNewsItemImage;
      GUI.DrawTexture(picRect, itemTex, ScaleMode.StretchToFill);

      Rect descRect = new Rect(picRect.x+picRect.width+pictureBorder, newsY+pictureBorder+titleH, textW, textH);
      GUI.Label(descRect, item.description, "NewsItemText");

      Rect border2Rect = new Rect(0, newsY+storyH, titleW, 1);
      GUI.DrawTexture(border2Rect, mFadeWhite);

      // When keyboard focus lands on a new item, the view scrolls just enough to show it. Worked
      // example with a 600-unit area, 270-unit stories and a 30-unit gap: item 2 at newsY 600 with
      // scroll 0 gives lowerY = 600 - 900 = -300, so the view scrolls down by 300.
      if(keyboardSelected && (mKeyboardSelectedeNewsItemIdx != newsItemIndex))
      {
        mKeyboardSelectedeNewsItemIdx = newsItemIndex;

        float upperY = newsY - mLaunchScreenNewsScrolPos.y; 
        float lowerY = mLaunchScreenNewsAreaRect.height-((newsY + storyH + titleBorderH) - mLaunchScreenNewsScrolPos.y);

        if(upperY < 0)
        {
          mLaunchScreenNewsScrolPos.y += upperY;
        }

        if(lowerY < 0)
        {
          mLaunchScreenNewsScrolPos.y -= lowerY;
        }
      }

      newsY += storyH + titleBorderH;
      newsItemIndex++;
    }

    GUI.EndScrollView();

    //Array down indicator
    if(mLaunchScreenNewsScrolPos.y == 0 && mLoadedNewsItems.Count > 2)
    {
      float coloration = Mathf.Lerp(0.6f, 1, (1+Mathf.Sin(Time.time*4))/2);
      GUI.color = new Color(coloration, coloration, coloration, 1);

      float arrowW = 60;
      float arrowH = 15;
      Rect arrowRect = new Rect(mLaunchScreenNewsAreaRect.center.x-arrowW/2, mLaunchScreenNewsAreaRect.y+mLaunchScreenNewsAreaRect.height-(arrowH+5), arrowW, arrowH);
      GUI.DrawTexture(arrowRect, mLaunchScreenNewsArrow);
      GUI.color = Color.white;
    }

    //Draw divider, color it grey
    GUI.color = mLaunchScreenUnselectedNewsColor;
    Rect dividerRect = new Rect(mLaunchScreenNewsAreaRect.x + mLaunchScreenNewsAreaRect.width + 25, mLaunchScreenNewsAreaRect.y + 100, 1, mLaunchScreenNewsAreaRect.height - 200);
    GUI.DrawTexture(dividerRect, mFadeWhite);
    GUI.color = Color.white;
    GUI.contentColor = Color.white;


    // Placeholder text is chosen by fetch state: waiting, failed, or fetched with nothing to show.
    if(mLoadedNewsItems.Count == 0)
    {
      string str=string.Empty;
      switch(mRemoteNewsState)
      {
      case NewsState.Waiting:
        str = StringManager.GetString("newsstate_waiting");//"Updated news is being retrieved";
        break;
      case NewsState.Failed:
        str = StringManager.GetString("newsstate_failed");//"There was an error retreiving news";
        break;
      case NewsState.Retreived:
        str = StringManager.GetString("newsstate_nonews");//"There are no new news items";
        break;
      }

      GUI.Label(mLaunchScreenNewsAreaRect, str, "NewsItemText");
    }

    GUI.Label(new Rect(guiW - 200, guiH - 23, 200, 23), "Alpha Version " + GameState.VersionString, "versionstring");

    // Clicking the logo's area (120 x 50 pixels converted to GUI units) at mObtaNoLogoPos opens
    // the controller info popup; this check does not test the window layer.
    if(new Rect(mObtaNoLogoPos.x, mObtaNoLogoPos.y, 120 / guiScaleFactor, 50 / guiScaleFactor).Contains(mousePosGUI) && Input.GetMouseButtonDown(0))
    {
      showingObtaNoInfoPopup = true;
    }

    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Turns keyboard axes plus the phone stick into one menu move, with the larger component
  /// deciding the direction. Worked example: input (0.3, -0.5) has magnitude 0.58, over the 0.25
  /// dead zone, and |y| &gt; |x|, so the move is down. Holding the stick repeats the move every 0.3
  /// s of real time.
  /// </summary>
  void HandleDirectionalInput()
  {
    if(mCurrentFocusedButton == null)
    {
      return;
    }

    HUDInputDirection direction = HUDInputDirection.invalid;

    float axisDeadZone = 0.25f;
    float x = Input.GetAxisRaw("Steering");
    float y = Input.GetAxisRaw("Vertical");
    Vector2 bmInput = mPlayer.obtaNoControl.GetMenuJoystick();
    x += bmInput.x;
    y += bmInput.y;
    Vector2 input = new Vector2(x,y);
    if(input.magnitude < axisDeadZone)
    {
      menuDirDebounce = 0;
    }else if(Time.realtimeSinceStartup > menuDirDebounce)
    {
      float xp = Vector2.Dot(Vector2.right, input);
      float yp = Vector2.Dot(Vector2.up, input);
      if(Mathf.Abs(yp) > Mathf.Abs(xp))
      {
        direction = yp > 0 ? HUDInputDirection.up : HUDInputDirection.down;
      }else
      {
        direction = xp > 0 ? HUDInputDirection.right : HUDInputDirection.left;
      }
    }

    if(direction != HUDInputDirection.invalid)
    {
      if(mCurrentFocusedButton == null)
      {
        Debug.LogError("There's no currently focused button!");
        return;
      }

      // When the focused button has no link in that direction, nothing moves, no sound plays and
      // the debounce is left as it was.
      ButtonInfo transitionButton = mButtonDefs.GetTransitionButton(mCurrentFocusedButton, direction);
      if(transitionButton != null)
      {
        SetFocusedButton(transitionButton.id);
        Camera.main.audio.PlayOneShot(menuSwapItemSound);
        menuDirDebounce = Time.realtimeSinceStartup + menuInputDebounceTime;
      }

    }
  }

  /// <summary>
  /// The button slides with the main-menu offset, or with the abilities panel after a round. Below
  /// level 4, where the ability bar is not drawn yet, it drops to near the bottom of the screen.
  /// </summary>
  void DrawGetMoreButton()
  {
    float screenW = safeRegionRect.width;
    float screenH = safeRegionRect.height;
    float objXOffset = MainMenuOffset.x;
    if(this.mGameState.mCurrentState == CurrentGameState.GS_GameOver)
    {
      objXOffset = AbilitiesXOffset;
    }

    float yPos = 565;
    if(mPlayer.Stats().Level < 4)
    {
      yPos = screenH-70;
    }

    Rect getMoreButtonRect = new Rect(objXOffset+screenW-300, yPos, 400, 50);
    if(DoButton(getMoreButtonRect, "Get More!", "MenuButtonSmall", "MainMenu_GetMore"))
    {
      ShowFullVersionInfo();
    }

  }

  /// <summary>
  /// Window callback for GUI.Window 4; the OK button hides the help image and restores default
  /// focus.
  /// </summary>
  void DrawHelpScreen(int windowID)
  {
    drawingWindowLayer = WINDOW_ID_HELP;
    GUI.DrawTexture(new Rect(0, 0, safeRegionRect.width, safeRegionRect.height), mHelpScreenTex);
    if(DoButton(new Rect(safeRegionRect.width-250, safeRegionRect.height-60, 200, 50), "OK", "MenuButtonSmall", ID_Help_Done))
    {
      AutoSetFocusedButton();
      showingHelpScreen = false;
    }
    drawingWindowLayer = WINDOW_ID_DEFAULT;

    return;
  }

  /// <summary>
  /// Window callback for the full-version popup; both buttons close it and restore focus, and the
  /// first also opens the store page through DoOpenURL.
  /// </summary>
  void DrawFullVersionInfo(int windowID)
  {
    drawingWindowLayer = WINDOW_ID_FULLVERSION_POPUP;

    GUI.depth = WINDOW_ID_DEFAULT;

    float screenW = guiW;
    float screenH = guiH;

    string messageStr = StringManager.GetString("fullversioninfo");

    GUI.Box(new Rect(0,0, screenW, screenH), string.Empty);

    float boxW = 600;
    float boxW_2 = boxW/2;
    float boxH = 600;
    float boxH_2 = boxH/2;
    GUI.Box(new Rect(screenW/2-boxW_2, screenH/2-boxH_2, boxW, boxH), string.Empty, "PopupBG");
    GUI.Label(new Rect(screenW/2-250, screenH/2-300, 500, 50), "Thanks For Playing!", "PlayerMessage");
    GUI.Label(new Rect(screenW/2-250, screenH/2-185, 500, 500), messageStr, "objective");
    if(DoButton(new Rect(screenW/2-125-120, screenH/2+200, 250, 60), "Check it out!", "MenuButtonSmall", ID_DialogYes))
    {
      DoOpenURL("http://www.game-studio.example/RaceTheSun/");
      showingFullVersionPopup = false;
      AutoSetFocusedButton();
    }
    if(DoButton(new Rect(screenW/2-125+120, screenH/2+200, 250, 60), "No Thanks", "MenuButtonSmall", ID_DialogNo))
    {
      showingFullVersionPopup = false;
      AutoSetFocusedButton();
    }
    GUI.depth = 1;
    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// The panel slides with ObjectiveXOffset. A null level definition switches the heading to the
  /// daily challenge text. The MORE STATS button uses a different id per state so it keeps that
  /// screen's navigation links.
  /// </summary>
  void DrawObjectives(float w, float h)
  {
    PlayerLevelDefinition levelInfo = mPlayer.mStatsTemplate.GetObjectiveInfoForCurrentLevel(mPlayer.Stats());

    GUI.Box(new Rect(ObjectiveXOffset-295, h-170, 1020, 172), string.Empty, "objectivesBG");
    float yPos = h-155;
    GUI.Label(new Rect(ObjectiveXOffset+10, yPos, 300, 45), "Player Level: " + mPlayer.Stats().Level, "GuiMedium");
    if(levelInfo == null)
    {
      yPos += 40;
      GUI.Label(new Rect(ObjectiveXOffset+10, yPos, 550, 40), "Daily challenge (earn a 5% point multiplier for remainder of day):", "objective");
    }else
    {
      yPos = yPos+40;
      GUI.Label(new Rect(ObjectiveXOffset+10, yPos, 300, 40), "Next Level Objectives:", "objective");
    }
    yPos += 20;
    DrawObjectivesInternal(h-90);

    if(mGameState.mCurrentState != CurrentGameState.GS_Playing)
    {
      GUIContent content = new GUIContent("MORE STATS", mLeftArrow);
      string id = mGameState.mCurrentState == CurrentGameState.GS_IntroScreen ? ID_StatsToggle : ID_DeathMenuMoreStats;
      // The button is hidden while the slideout is open; DrawStatsOverlay draws LESS STATS in
      // about the same spot with the same id, so focus stays in place.
      if(!showingStatsSlideout && DoButton(new Rect(ObjectiveXOffset-100, 565, 400, 50), content, "MenuButtonSmall", id))
      {
        showingStatsSlideout = true;
      }
    }

    if(showingStatsSlideout)
    {
      DrawStatsOverlay(w, h);
    }
  }

  /// <summary>
  /// Rows are 23 units apart and null objectives take no row. Progress counts appear only on
  /// unfinished objectives, and only for lifetime totals or during play. While flashing, the
  /// integer part of Time.time * 2 alternates parity every 0.5 s, hiding this round's completed
  /// objectives every other half second.
  /// </summary>
  void DrawObjectivesInternal(float yStart)
  {
    PlayerObjective[] objectives = mPlayer.mStatsTemplate.GetCurrentObjectives(mPlayer.Stats());
    if(objectives == null)
    {
      return;
    }

    float yPos = yStart;
    bool[] completedObjectives = mPlayer.Stats().mThisRoundCompletedObjectives;

    string objectiveStyle = "objective";
    if(mGameState.mCurrentState == CurrentGameState.GS_Playing &&! bPaused)
    {
      objectiveStyle = "objective_ingame";
    }

    bool shouldDrawCompleted = true;
    if(flashCompletedObjectives)
    {
      shouldDrawCompleted = (((int)(Time.time*2))%2) == 0;
    }
    for(int i = 0; i < objectives.Length; ++i)
    {
      PlayerObjective objective = objectives[i];
      if(objective != null)
      {
        int progress = 0;
        bool isComplete = false;
        mPlayer.mStatsTemplate.GetObjectiveProgress(mPlayer.Stats(), objective, i, out progress, out isComplete);
        string status = isComplete ? "[X] " : "[  ] ";

        string progressString = string.Empty;
        if(!isComplete)
        {
          if(objective.mIsLifetimeTotal || mGameState.mCurrentState == CurrentGameState.GS_Playing)
          {
            progressString = " (" + progress.ToString("n0") + "/" + objective.mValue.ToString("n0") + ")";
          }
        }
        // Objectives not completed this round are always drawn; only those completed this round
        // blink.
        if(!completedObjectives[i] || shouldDrawCompleted)
        {
          GUI.Label(new Rect(ObjectiveXOffset+10, yPos, 600, 30), status + PlayerStats.GetObjectiveTypeDescr(objective) + progressString, objectiveStyle);
        }
        yPos += 23;
      }
    }
  }

  /// <summary>
  /// sinFactor ranges from 0.5 to 1.5, so the tint swings between 0.7 and 0.9 grey about every 0.79
  /// s and marks the focused control.
  /// </summary>
  void DoSelectedControlFlash()
  {
    float sinFactor = 1+Mathf.Sin(Time.realtimeSinceStartup*8)/2;
    float flashVal = 1-sinFactor*0.2f;
    GUI.color = new Color(flashVal, flashVal, flashVal, 1);
    GUI.contentColor = GUI.color;
  }

  /// <summary>
  /// A press comes from a mouse click or from the action key while this control has focus. It is
  /// accepted only after the debounce time and only when this layer is the top one. Accepting
  /// clears the pending action so one key press fires at most one button, and adds a 0.1 s
  /// debounce.
  /// </summary>
  bool DoButton(Rect r, GUIContent content, GUIStyle style, string controlName)
  {
    bool isFocused = mCurrentFocusedButton != null && controlName == mCurrentFocusedButton.id;
    if(isFocused)
    {
      DoSelectedControlFlash();
    }

    GUI.SetNextControlName(controlName);
    bool result = GUI.Button(r, content, style) || KeyboardSelected(controlName);

    if(result && Time.realtimeSinceStartup > stateDebounce && masterWindowLayer == drawingWindowLayer)
    {
      bPendingActionPress = false;//Just to be safe
      stateDebounce = Time.realtimeSinceStartup + 0.1f;
      Camera.main.audio.PlayOneShot(menuSelectItemSound);
    }else
    {
      result = false;
    }


    // Only the focused control changed the tint, so only it needs to restore white.
    if(isFocused)
    {
      GUI.color = Color.white;
      GUI.contentColor = Color.white;
    }

    return result;
  }

  bool DoButton(Rect r, string label, GUIStyle style, string controlName)
  {
    GUIContent content = new GUIContent(label);
    return DoButton(r, content, style, controlName);
  }

  /// <summary>
  /// When focused, the stick moves the value by 65% of the range per second; at full tilt over 0 to
  /// 1 that is about 1.5 s from empty to full. The mouse slider then runs over 0 to 1.
  /// </summary>
  float DoHorizontalSlider(Rect r, float currentVal, float min, float max, string controlName)
  {
    if(GetNameOfFocusedControl() == controlName)
    {
      DoSelectedControlFlash();
      float multiplyFactor = 0.65f;
      float x = Input.GetAxisRaw("Steering");
      Vector2 bmInput = mPlayer.obtaNoControl.GetMenuJoystick();
      x += bmInput.x;
      currentVal = Mathf.Clamp(currentVal + x*(max-min)*multiplyFactor*Time.deltaTime, min, max);
    }
    currentVal = GUI.HorizontalSlider(r,currentVal, 0, 1);

    GUI.color = Color.white;
    GUI.contentColor = Color.white;
    return currentVal;
  }

  /// <summary>
  /// True only in the frame of an action press, and only for the control whose name FocusControl
  /// recorded.
  /// </summary>
  bool KeyboardSelected(string controlName)
  {
    bool actionPressed = bPendingActionPress;
    bool nameMatch = GetNameOfFocusedControl() == controlName;
    return nameMatch && actionPressed;
  }

  /// <summary>
  /// Requires an absolute URI with the http or https scheme.
  /// </summary>
  private static bool IsWebURL(string url)
  {
    Uri uri;
    return Uri.TryCreate(url, UriKind.Absolute, out uri)
      && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
  }

  public static string ExtractDomainNameFromURL(string Url)
  {
    if (Url.Contains("://"))
    {
      Url = Url.Split(new string[]{ @"://" }, 2, StringSplitOptions.None)[1];
    }
    Url = Url.Split('/')[0];

    int lastDot = Url.LastIndexOf('.'); 
    if (lastDot != -1)
    {
      Url = Url.Substring(0, lastDot);
    }
    return Url;
  }

  void DoOpenURL(string URL)
  {
    // On the web player, links matching the hard-coded site string get a source parameter naming
    // the host page that embeds the game.
    if(Application.isWebPlayer && Application.absoluteURL != null)
    {
      if(URL.Contains("game-studio.example"))
      {
        URL = URL + "?source=" + ExtractDomainNameFromURL(Application.absoluteURL);
      }
    }

    // The 0.2 s debounce stops the press that opened the link from immediately dismissing the
    // notice dialog shown next.
    stateDebounce = Time.realtimeSinceStartup + 0.2f;
    DoModalDialog(StringManager.GetString("misc_openingURLTitle"), StringManager.GetString("misc_openingURL"), true);
    if(Application.isWebPlayer)
    {
      // Backslashes and single quotes are percent-encoded because the URL is placed inside a
      // single-quoted string in the page script.
      Application.ExternalEval("window.open('" + URL.Replace("\\", "%5C").Replace("'", "%27") + "','Window title')");
    }else
    {
      Application.OpenURL(URL);
    }
  }

  /// <summary>
  /// Eases the main-menu content 500 units to the right with a quadratic ease-in over 0.75 s, then
  /// starts the round. Worked example: at 0.375 s the fraction is 0.5, squared to 0.25, giving an
  /// offset of 125.
  /// </summary>
  IEnumerator StartGameSequence()
  {
    showingStatsSlideout = false;
    float lerpTime = 0.75f;
    float timeLeft = lerpTime;
    while(timeLeft > 0)
    {
      timeLeft = Mathf.Max(0, timeLeft-Time.deltaTime);
      float pct = (lerpTime-timeLeft)/lerpTime;
      pct = pct*pct;
      MainMenuOffset = Vector2.Lerp(new Vector2(0,0), new Vector2(500,0), pct);

      yield return new WaitForEndOfFrame();
    }

    mGameState.NotifyPlayerRoundStart();
  }

  void DrawInGameHUD(float w, float h)
  {
    long score = (long)mPlayer.Score();
    float dist = mPlayer.Distance();

    if(!bPaused)
    {
      //if we started the game and something is notable going on
      string mPlayerMessage = mPlayer.GetPlayerMessage();

      if(mPlayerMessage != null)
      {
        GUI.Label(new Rect(w*0.5f - 300, h-275, 600, 200), mPlayerMessage, "playermessage");
      }

    }

    // Score, multiplier and combo meter only appear after 500 distance units, together with the
    // pause button.
    if(dist > 500)
    {
      //Draw score
      string scoreString = string.Empty + score.ToString("n0");

      GUI.Label(new Rect(-220, 10, 500, 65), string.Empty, "ScoreContainer");
      GUI.color = mMultiplierBGColor;
      GUI.Label(new Rect(-300, 100, 500, 65), string.Empty, "ScoreContainer");
      GUI.color = Color.white;

      GUI.Label(new Rect(10, 10, 500, 65), scoreString, "Score");
      GUI.Label(new Rect(10, 100, 100, 65), "x " + mPlayer.Multiplier(), "Score");

      int curCombo = mPlayer.TriComboCount();
      int maxCombo = mPlayer.TriComboCountMax();

      float cellSize = 20;
      // The combo meter is maxCombo cells of 20 units; the UV width equals the cell count, so a
      // repeating texture shows one copy per cell. With maxCombo 5 the background is 100 units
      // wide.
      float sizeOfBottomLeftRect = cellSize * maxCombo;
      Rect progRect = new Rect(5, 75, sizeOfBottomLeftRect, cellSize);
      GUI.color = Color.black;
      GUI.DrawTextureWithTexCoords(progRect, mTriCounterBG, new Rect(0, 0, maxCombo, 1));
      GUI.color = Color.white;
      Rect progTextureCont = new Rect(5, 75, cellSize*curCombo, cellSize);
      GUI.DrawTextureWithTexCoords(progTextureCont, mTriCounterFG, new Rect(0, 0, curCombo, 1));

      if(mTriGrabFlashTimeLeft > 0)
      {
        float flashTotalTime = 0.75f;
        // The flash grows from one cell (20) to ten cells (200) while alpha falls as 1 - pct^2.
        // Worked example halfway through, with 0.375 s left: pct 0.5, size 110, alpha 0.75.
        mTriGrabFlashTimeLeft = Mathf.Clamp01(mTriGrabFlashTimeLeft-Time.deltaTime);
        float expandedSize = cellSize*10;
        float pct = (flashTotalTime-mTriGrabFlashTimeLeft)/flashTotalTime;
        float flashSize = Mathf.Lerp(cellSize, expandedSize, pct);
        float flashX = progRect.x + mTriGrabFlashIndex*cellSize + cellSize/2;
        float flashY = progRect.y + cellSize/2;
        Rect flashRect = new Rect(flashX - flashSize/2, flashY-flashSize/2, flashSize, flashSize);
        float flashAlpha = 1 - pct*pct;
        GUI.color = new Color(1, 1, 1, flashAlpha);
        GUI.DrawTexture(flashRect, mTriCounterFG);
        GUI.color = Color.white;
      }
    }


    // A UV width of -1 mirrors the powerup container horizontally for the left side.
    GUI.DrawTextureWithTexCoords(new Rect(-20, h-300, 128, 32), mPowerupContainerTex,  new Rect(0,0,-1,1));



    int numJumpPowerups = mPlayer.NumJumpPowerups;
    if(numJumpPowerups > 0)
    {
      GUI.DrawTextureWithTexCoords(new Rect(0,h-380,100,100), mJumpPowerupTex, new Rect(0,0,1,1));
      // The count is only labelled when the JumpMaster ability is active; otherwise only the icon
      // shows.
      if(mPlayer.mStatsTemplate.IsAbilityActive(mPlayer.Stats(), ItemID.Ability_JumpMaster))
      {
        GUI.Label(new Rect(0,h-380,100,100), ""+numJumpPowerups, "playermessage");
      }
    }

    DrawAllAbilities(w, h, guiScaleFactor, false);

    // The pause menu shows objectives and a column of buttons at the right edge, 70 to 75 units
    // apart.
    if(bPaused)
    {
      DrawObjectives(w, h);
      GUI.Label(new Rect(w/2-250, h/2-25, 500, 50), "Paused", "GuiMedium_Centered");

      Rect pausedMenuButton = new Rect(w-145,10,400,65);
      if(DoButton(pausedMenuButton, "Resume", "PauseMenuButton", ID_Pause_Resume))
      {
        SetPaused(false);
      }

      pausedMenuButton.y += 70;

      if(DoButton(pausedMenuButton, "Options", "PauseMenuButton", ID_Pause_Options))
      {
        ToggleOptionsPanel(true);
      }

      pausedMenuButton.y += 75;
      if(DoButton(pausedMenuButton, "Main", "PauseMenuButton", ID_Pause_Main))
      {
        StartCoroutine(DoQuitToMainMenuDialog());
      }

      pausedMenuButton.y += 75;
      DrawFullscreenButton(pausedMenuButton, ID_Pause_FullScreen, "PauseMenuButton");
    }else
    {
      GUIContent content = new GUIContent(string.Empty, mPauseTex);
      if(dist > 500 && DoButton(pauseButtonRect, content, "pausebutton", "Pause"))
      {
        SetPaused(true);
      }
      // Mid-run completions blink under the HUD for as long as DoObjectiveFlash keeps the flag on.
      if(flashCompletedObjectives)
      {
        DrawObjectivesInternal(h-100);
      }
    }
  }

  /// <summary>
  /// Notifies the HUD that the player just completed an objective.
  /// </summary>
  public void NotifyCompletedObjective()
  {
    // Started by name, like the fade, through StartCoroutine's string overload.
    StartCoroutine("DoObjectiveFlash");
  }

  public void NotifyGrabbedTri(int index)
  {
    mTriGrabFlashTimeLeft = 0.75f;
    // Callers pass a one-based tri number; the meter uses zero-based cells.
    mTriGrabFlashIndex = index-1;
  }

  /// <summary>
  /// Flash the 'score multiplier' color for 'forTime'
  /// </summary>
  public void Multiplier_Flash(Color flashColor, float forTime)
  {
    // Overlapping flashes all write the same colour, and whichever finishes last sets it back to
    // white.
    StartCoroutine(Multiplier_Flash_Internal(flashColor, forTime));
  }

  /// <summary>
  /// The lerp factor oscillates between 0 and 1 at 20 radians per second, about 3.2 swings a
  /// second.
  /// </summary>
  IEnumerator Multiplier_Flash_Internal(Color flashColor, float forTime)
  {
    float timer = forTime;
    while(timer > 0)
    {
      timer -= Time.deltaTime;
      //oscillation value between [0,1]
      float sinValue = (1+Mathf.Sin(Time.time*20))/2;
      //oscillate between flash & white
      mMultiplierBGColor = Color.Lerp(Color.white, flashColor, sinValue);
      yield return null;
    }
    mMultiplierBGColor = Color.white;
  }

  IEnumerator DoObjectiveFlash()
  {
    flashCompletedObjectives = true;
    yield return new WaitForSeconds(5f);
    // The flag is only cleared during play; after the round has ended DoEndGameSequence owns it.
    if(GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
    {
      flashCompletedObjectives = false;
    }
  }

  /// <summary>
  /// Clears the tooltip, draws the assigned abilities and, on menu screens, the selection bar. When
  /// abilities are unlocked but none assigned, the tooltip alternates between a prompt and blank
  /// every 0.5 s, unless hovering already set one.
  /// </summary>
  void DrawAllAbilities(float w, float h, float guiScale, bool doSelection)
  {
    mGuiTooltip = null;
    bool hasAnyAbilities = DrawAbilities(w, h, guiScale, mousePosGUI, doSelection);
    bool hasUnlockedAbilities = false;
    if(doSelection)
    {
      hasUnlockedAbilities = DrawAbilitySelection(w, h, mousePosGUI);
      if(!hasAnyAbilities && hasUnlockedAbilities)
      {
        if(mGuiTooltip == null)
        {
          if((int)(Time.time*2)%2==0)
          {
            mGuiTooltip = "Select an ability to activate it.";
          }else
          {
            mGuiTooltip = string.Empty;
          }
        }
      }
    }

    GUI.Label(new Rect(AbilitiesXOffset + 800, h-160, 800, 30), mGuiTooltip, "powertooltip");
  }

  /// <summary>
  /// Walks the first three assigned-ability entries, where -1 means empty, and draws each icon in a
  /// 96-unit box at the right edge above the container. On menus with no popup on top, hovering
  /// greys the icon and sets its tooltip, and a click calls SelectAbility with active set to false.
  /// </summary>
  bool DrawAbilities(float w, float h, float guiScale, Vector3 guiMousePos, bool doSelection)
  {
    GUI.DrawTextureWithTexCoords(new Rect(AbilitiesXOffset + w-128+20, h-300, 128, 32), mPowerupContainerTex, new Rect(0,0,1,1));
    float startX = AbilitiesXOffset + w - 96;
    float yPos = h-378;

    Color origColor = GUI.color;
    bool hasAnyAbilities = false;
    for(int i = 0; i < 3; ++i)
    {
      int assignedAbilityIndex = mPlayer.Stats().mAssignedAbilities[i];
      if(assignedAbilityIndex != -1)
      {
        hasAnyAbilities = true;
        Texture icon = mPlayer.mStatsTemplate.mAbilityDefs[assignedAbilityIndex].Icon;

        if(icon != null)
        {
          Rect iconRect = new Rect(startX, yPos, 96, 96);
          if(doSelection && masterWindowLayer == WINDOW_ID_DEFAULT && iconRect.Contains(guiMousePos))
          {
             GUI.color = Color.gray;
            if(Input.GetMouseButtonDown(0))
            {
              SelectAbility(assignedAbilityIndex, 0 , false);//toggle selection status
            }

            ItemUnlock unlock = mPlayer.mStatsTemplate.GetItemUnlock(mPlayer.mStatsTemplate.mAbilityDefs[assignedAbilityIndex].Item);
            string name = unlock.mItemName;
            mGuiTooltip = name + ": " + mPlayer.mStatsTemplate.mAbilityDefs[assignedAbilityIndex].Description;
          }

          GUI.DrawTexture(iconRect, icon);
          GUI.color = Color.white;
        }
      }
    }

    GUI.color = origColor;
    return hasAnyAbilities;
  }

  /// <summary>
  /// Only above level 3: draws every ability definition as a 75-unit icon, 85 units apart. Locked
  /// ones get the lock icon and the full-version tooltip. Hover, or focus on the matching
  /// Ability_Slot id, greys the icon, and a click or action press on an unlocked one flips it on or
  /// off. Returns whether any ability is unlocked.
  /// </summary>
  bool DrawAbilitySelection(float w, float h, Vector3 UIMousePos)
  {
    float startX = AbilitiesXOffset + 750;
    float yPos = h-115;
    PlayerStats template = mPlayer.mStatsTemplate;
    bool hasUnlockedAbilities = false;

    if(mPlayer.Stats().Level > 3)
    {
      GUI.Box(new Rect(AbilitiesXOffset + 595, h-170, 1020, 172), string.Empty, "abilityselectionBG");

      for(int i = 0; i < template.mAbilityDefs.Length; ++i)
      {
        Texture icon = null;
        string tooltip = "Only available in full version";

        Rect iconRect = new Rect(startX, yPos, 75, 75);

        bool hasUnlockItem = template.mAbilityDefs[i].Item != ItemID.Undefined;
        bool abilityUnlocked = hasUnlockItem && template.IsItemUnlocked(mPlayer.Stats(), template.mAbilityDefs[i].Item);
        bool abilityEnabled = abilityUnlocked;
        bool isActive = mPlayer.mStatsTemplate.IsAbilityActive(mPlayer.Stats(), template.mAbilityDefs[i].Item);

        icon = mPlayer.mStatsTemplate.mAbilityDefs[i].Icon;
        if(!abilityUnlocked)
        {
          icon = mAbilityLockedIcon;
        }
        
        if(abilityUnlocked)
        {
          hasUnlockedAbilities = true;
          ItemUnlock unlock = template.GetItemUnlock(template.mAbilityDefs[i].Item);
          if(unlock != null)
          {
            string name = unlock.mItemName;
            tooltip = name + ": " + template.mAbilityDefs[i].Description;
          }
        }

        if(icon != null)
        {
          bool masterLayerOk = masterWindowLayer == WINDOW_ID_DEFAULT;
          if((iconRect.Contains(UIMousePos) && masterLayerOk) || GetNameOfFocusedControl() == ID_AbilitySlotPrefix+i)
          {
            GUI.color = Color.gray;
            if(abilityEnabled)
            {
              // && binds tighter than ||, so this reads as (mouseDown event and button down) or a
              // pending action press; the press is then used up so it selects only once.
              if(Event.current.type == EventType.mouseDown && Input.GetMouseButtonDown(0) || bPendingActionPress)//Only click on the DOWN state
              {
                SelectAbility(i, 0, !isActive);//toggle selection status
                bPendingActionPress = false;
              }
            }

            mGuiTooltip = tooltip;
          }

          GUI.DrawTexture(iconRect, icon);
          if(isActive)
          {
            GUI.DrawTexture(iconRect, mAbilitySelectedTex);
          }

          GUI.color = Color.white;
        }

        startX += 85;
      }
    }

    return hasUnlockedAbilities;
  }

  /// <summary>
  /// Both callers shown pass slot 0; the choice is tracked as an analytics event before the stats
  /// template is updated.
  /// </summary>
  void SelectAbility(int abilityIndex, int slotIndex, bool active)
  {
    Analytics.TrackEvent("Gameplay", "Selected_Ability_"+abilityIndex, string.Empty, -1);
    mPlayer.mStatsTemplate.SetAbilityActive(mPlayer.Stats(), abilityIndex, slotIndex, active);
    Camera.main.audio.PlayOneShot(menuSelectItemSound);
  }

  /// <summary>
  /// The panel follows PostGameStatsPos.y as it slides in. "New High Score!" shows when this
  /// round's score equals the stored best.
  /// </summary>
  void DrawGameOverScreen(float screenW, float screenH)
  {
    int initialYOffset = 40;

    //Get stats
    long score = mPlayer.Score();
    int dist = (int)mPlayer.Distance();
    int numCoinPoints = mPlayer.ExtraPoints();
    // Shows the objective score bonus as a whole percentage, rounded up: a multiplier of 1.05
    // gives 5.
    int pointsFromObjectives = Mathf.CeilToInt(((mPlayer.mStatsTemplate.GetScoreMultiplier(mPlayer.Stats())-1)*100));
    float w = 550;
    float h = 550;
    initialYOffset = 70;

    float halfW = w*0.5f;
    float centerX = screenW/2;
    float x = centerX-halfW;
    float y = initialYOffset + PostGameStatsPos.y;
    GUI.Label(new Rect(x, y, w, h), string.Empty, "GameOverBG");
    GUI.Label(new Rect(centerX-200, y+15, 400, 50), "DEATH", "GuiVeryLarge");
    string deathStatement = "Inevitable, yet unexpected";
    GUI.Label(new Rect(centerX-200, y+60, 400, 50), deathStatement, "GuiMedium_Centered");

    float resultsX = centerX-250;
    float resultsY = y+110;

    GUI.Label(new Rect(centerX-250, resultsY, 500, 50), "Score: " + score.ToString("n0"), "GuiLarge");
    resultsY += 40;

    long highScore = mPlayer.BestScore();

    GUI.color = Color.white;
    if(score == highScore)
    {
      GUI.Label(new Rect(centerX-200, resultsY, 400, 50), "New High Score!", "GuiVerySmall");
    }else
    {
      GUI.Label(new Rect(centerX-200, resultsY, 400, 50), "(High Score:" + highScore.ToString("n0") + ")", "GuiVerySmall");
    }

    resultsY += 35;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Total Distance: " + dist.ToString("n0"), "GuiMedium_Centered");
    resultsY += 30;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Regions Cleared: " + mPlayer.Stage(), "GuiMedium_Centered");
    resultsY += 30;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Tris Collected: " + mPlayer.LastRoundCoinsCollected(), "GuiMedium_Centered");
    resultsY += 30;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Tri Points: " + numCoinPoints.ToString("n0"), "GuiMedium_Centered");
    resultsY += 30;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Highest Multiplier Attained: " + mPlayer.LastRoundMaxMultiplier(), "GuiMedium_Centered");
    resultsY += 30;
    // The objective multiplier line only appears at max level, which is when the daily challenge
    // bonus applies.
    if(mPlayer.mStatsTemplate.IsMaxLevel(mPlayer.Stats()))
    {
      GUI.Label(new Rect(resultsX, resultsY, 500, 50), "Objective Multiplier: " + pointsFromObjectives.ToString("n0") + "%", "GuiMedium_Centered");
    }
    resultsY += 40;
    GUI.Label(new Rect(resultsX, resultsY, 500, 50), deathTip, "GuiMedium_Centered");

    string replayStr = string.Empty;
    if(bStatsScreenAllowRestart)
    {
      replayStr = "PLAY AGAIN";
    }

    //If a tooltip is currently being shown, anywhere, it will stick around until a mouse enters the GUI space. A GUI unfocus will help alleviate this problem
    if(drawingWindowLayer == masterWindowLayer)
    {
      GUI.UnfocusWindow();
    }

    Rect playBtnRect = new Rect(centerX-250, y+430, 500, 115);
    // Until bStatsScreenAllowRestart is set the button has an empty label and a press does
    // nothing, though DoButton still plays its sound.
    if(DoButton(playBtnRect, replayStr, "MenuButtonLarge", ID_DeathMenu_Play))
    {
      if(bStatsScreenAllowRestart)
      {
        NotifyPlayerWantsRestart();
      }
    }

    if(DoButton(new Rect(-40, 10, 130, 70), "Main", "MenuButtonSmall", ID_DeathMenu_BackToMain))
    {
      GameState.Instance().NotifyPlayerMainMenu();
    }
  }

  /// <summary>
  /// Draws only on the web player. Leaving fullscreen happens at once, while entering goes through
  /// a confirmation dialog that the keyboard can only decline.
  /// </summary>
  private void DrawFullscreenButton(Rect r, string buttonID, string style = null)
  {
    if(style == null)
      style = "MenuButtonSmall";

    string fullscreenName = Screen.fullScreen ? "Exit Full" : "Fullscreen";
    if(Application.isWebPlayer && DoButton(r, fullscreenName, style, buttonID))
    {
      if(Screen.fullScreen)
      {
        SetFullscreen(false);
      }else
      {
        StartCoroutine(DoFullScreenDialog());
      }
    }
  }

  /// <summary>
  /// Focus starts on the confirmation's No button; fullscreen is applied only after a Yes click.
  /// </summary>
  IEnumerator DoFullScreenDialog()
  {
    DoModalDialog("Activate Fullscreen?", "To Activate Fullscreen, click 'yes.' with mouse button", false, true);
    SetFocusedButton(ID_DialogSpecialNo);
    while(showingModalDialog)
    {
      yield return null;
    }

    if(dialogResponse)
    {
      SetFullscreen(true);
    }
  }

  /// <summary>
  /// Lifetime stats panel drawn from x = -150, so part of it hangs off the left edge; LESS STATS
  /// closes it using the same id as the MORE STATS button it replaces.
  /// </summary>
  void DrawStatsOverlay(float screenW, float screenH)
  {
    float initialYOffset = -150;

    float yPos = 70;

    //Player overall stats
    long highscore = mPlayer.BestScore();
    int coins = mPlayer.mStatsTemplate.GetStat(mPlayer.Stats(), PlayerStatType.CoinsCollected);
    int roundsPlayed = mPlayer.mStatsTemplate.GetStat(mPlayer.Stats(), PlayerStatType.RoundsPlayed);
    int suns = mPlayer.mStatsTemplate.GetStat(mPlayer.Stats(), PlayerStatType.SunsetsReached);
    int stages = mPlayer.mStatsTemplate.GetStat(mPlayer.Stats(), PlayerStatType.RegionsCleared);

    float w = 550;
    float h = 550;

    float halfW = w*0.5f;
    float centerX = initialYOffset+halfW;
    float x = initialYOffset;
    float y = yPos;
    GUI.Label(new Rect(x, y, w, h), string.Empty, "StatsScreenBG");
    GUI.Label(new Rect(centerX-200, y+15, 400, 50), "STATS", "GuiLarge");

    yPos = y+100;
    GUI.Label(new Rect(centerX-100, yPos, 500, 50), "Best Score: " + highscore.ToString("n0"), "GuiMedium");
    GUI.Label(new Rect(centerX-100, yPos+=50, 500, 50), "Tris Collected: " + coins.ToString("n0"), "GuiMedium");
    GUI.Label(new Rect(centerX-100, yPos+=50, 500, 50), "Rounds Played: " + roundsPlayed.ToString("n0"), "GuiMedium");
    GUI.Label(new Rect(centerX-100, yPos+=50, 500, 50), "Sunsets Reached: " + suns.ToString("n0"), "GuiMedium");
    GUI.Label(new Rect(centerX-100, yPos+=50, 500, 50), "Regions Cleared: " + stages.ToString("n0"), "GuiMedium");

    string id = mGameState.mCurrentState == CurrentGameState.GS_IntroScreen ? ID_StatsToggle : ID_DeathMenuMoreStats;
    GUIContent content = new GUIContent("LESS STATS", mLeftArrow);
    if(DoButton(new Rect(-100, 565, 400, 50), content, "MenuButtonSmall", id))
    {
      showingStatsSlideout = false;
    }
  }

  /// <summary>
  /// Shows the unlock earned with the new level; Next clears postGameLevelupInfo, which ends the
  /// wait loop in DoLevelupSequence.
  /// </summary>
  void DrawLevelupInfo(float w, float h)
  {
    float centerW = w/2;
    float centerH = h/2;

    float boxW = 600;
    float boxW_2 = boxW/2;
    float boxH = 600;
    float boxH_2 = boxH/2;
    GUI.Box(new Rect(centerW-boxW_2, centerH-boxH_2, boxW, boxH), string.Empty, "PopupBG");
    GUI.Label(new Rect(centerW-200, centerH-boxH_2+75, 400, 50), "NEW LEVEL: " + this.mPlayer.Stats().Level, "GuiVeryLarge");

    ItemUnlock unlockInfo = mPlayer.mStatsTemplate.GetItemUnlock(postGameLevelupInfo.mItemUnlock);
    if(unlockInfo != null)
    {
      GUI.Label(new Rect(centerW-200, centerH-boxH_2+130, 400, 50), "Unlocked: " + unlockInfo.mItemName, "levelheader");
      if(unlockInfo.mItemTexture)
      {
        GUI.DrawTexture(new Rect(centerW-128, centerH-130, 256, 256), unlockInfo.mItemTexture);
      }
      GUI.Label(new Rect(centerW-225, centerH+135, 450, 300), unlockInfo.mItemDesc, "levelinfo");
    }

    if(DoButton(new Rect(centerW-75, centerH+215, 150, 50), "Next", "MenuButtonSmall", ID_LevelupOK))
    {
      postGameLevelupInfo = null;
      AutoSetFocusedButton();
    }

    return;
  }

  /// <summary>
  /// Drawn inline rather than as a GUI.Window, so it sets and restores its own layer id. The text
  /// field and buttons appear while waiting for input or after a failure, allowing a retry; success
  /// shows only Ok.
  /// </summary>
  void DrawEmailPopup(float w, float h)
  {
    drawingWindowLayer = WINDOW_ID_EMAILPOPUP;
    float boxW = 600;
    float boxW_2 = boxW/2;
    float boxH = 300;
    float boxH_2 = boxH/2;
    GUI.Box(new Rect(w/2-boxW_2, h/2-boxH_2, boxW, boxH), string.Empty, "PopupBG");

    string messageStr = null;
    switch(mEmailState)
    {
    case EmailSignupState.WaitingForUserAction:
      messageStr = "Register your email for Race The Sun news!";
      break;
    case EmailSignupState.WaitingForServer:
      messageStr = "Just a moment...";
      break;
    case EmailSignupState.Success:
      messageStr = "Success! Check your email for a confirmation message";
      break;
    case EmailSignupState.Fail:
      messageStr = "Sorry, there was a server issue or something... Maybe try again?";
      break;
    }

    GUI.Label(new Rect(w/2-230, h/2-110, 500, 60), messageStr, "dialogstring");

    if(mEmailState == EmailSignupState.WaitingForUserAction || mEmailState == EmailSignupState.Fail)
    {
      // Named so the field can hold keyboard focus; FocusControl avoids taking Unity focus away
      // while this popup is open.
      GUI.SetNextControlName("Email_Input");
      emailString = GUI.TextField(new Rect(w/2-200, h/2-50, 400, 50), emailString);

      //Buttons
      if(DoButton(new Rect(w/2-230, h/2+20, 150, 50), "Submit", "MenuButtonSmall", ID_EmailYes))
      {
        StartCoroutine(DoEmailSubscribe());
      }
      // Later and Never both close the popup; the flag passed to GameState tells them apart.
      if(DoButton(new Rect(w/2-75, h/2+20, 150, 50), "Later", "MenuButtonSmall", ID_EmailLater))
      {
        showingEmailPopup = false;
        GameState.Instance().DismissEmailDialog(false);
      }
      if(DoButton(new Rect(w/2+80, h/2+20, 150, 50), "Never", "MenuButtonSmall", ID_EmailNever))
      {
        showingEmailPopup = false;
        GameState.Instance().DismissEmailDialog(true);
      }
    }

    if(mEmailState == EmailSignupState.Success)
    {
      if(DoButton(new Rect(w/2-75, h/2+20, 150, 50), "Ok", "MenuButtonSmall", ID_DialogYes))
      {
        showingEmailPopup = false;
      }
    }

    // Any button that closed the popup this pass hands focus back to the screen underneath.
    if(!showingEmailPopup)
    {
      AutoSetFocusedButton();
    }
    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Window callback for the controller info popup; either button closes it, and More Info also
  /// opens the controller's site.
  /// </summary>
  void DrawObtaNoInfoDialog(int windowID) 
  {
    float screenW = guiW;
    float screenH = guiH;

    drawingWindowLayer = WINDOW_ID_OBTANOINFO;

    float boxW = 500;
    float boxW_2 = boxW/2;
    float boxH = 500;
    float boxH_2 = boxH/2;
    float boxY = screenH/2-boxH_2;
    float boxX = screenW/2;
    GUI.Box(new Rect(0,0, screenW, screenH), string.Empty);
    GUI.Box(new Rect(screenW/2-boxW_2, screenH/2-boxH_2, boxW, boxH), string.Empty, "PopupBG");

    GUI.Label(new Rect(boxX-225, boxY+10, 450, 60), "Use Your Phone As a Controller!", "GUIMedium_Centered");

    if(mObtaNoPopupTexture != null)
    {
      Rect r = new Rect(boxX-150, boxY+80, 300, 255);
      GUI.DrawTexture(r, mObtaNoPopupTexture);
    }

    

    GUI.Label(new Rect(boxX-225, boxY+300, 450, 150), StringManager.GetString("misc_obtanoinfo"), "dialogstring");

    float btnY = screenH/2+boxH_2-70;
    if(DoButton(new Rect(boxX-50-150, btnY, 150, 50), "More Info", "MenuButtonSmall", ID_DialogYes))
    {
      DoOpenURL("http://www.playobtano.com");
      showingObtaNoInfoPopup = false;
    }

    if(DoButton(new Rect(boxX+50, btnY, 150, 50), "No thanks", "MenuButtonSmall", ID_DialogNo))
    {
      showingObtaNoInfoPopup = false;
    }

    if(!showingObtaNoInfoPopup)
    {
      AutoSetFocusedButton();
    }

    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Window callback for the modal dialog. The box grows by 1.5 units per message character with a
  /// 250-unit minimum, so a 300-character message gets a 450-unit box. Closing sets dialogResponse
  /// before clearing the flag that waiting coroutines poll.
  /// </summary>
  void DrawModalDialog(int windowID)
  {
    float screenW = guiW;
    float screenH = guiH;

    drawingWindowLayer = WINDOW_ID_MODALDIALOG;

    float boxW = 500;
    float boxW_2 = boxW/2;
    float boxH = dialogMessage.Length * 1.5f;
    boxH = Mathf.Max(boxH, 250);
    float boxH_2 = boxH/2;
    float boxY = screenH/2-boxH_2;
    float boxX = screenW/2;
    GUI.Box(new Rect(0,0, screenW, screenH), string.Empty);
    GUI.Box(new Rect(screenW/2-boxW_2, screenH/2-boxH_2, boxW, boxH), string.Empty, "PopupBG");


    float titleH = 90;
    if(dialogTitle != null)
      GUI.Label(new Rect(boxX-225, boxY+10, 450, 60), dialogTitle, "GuiLarge");

    float textH = (boxH-70)-titleH;
    GUI.Label(new Rect(boxX-225, boxY+85, 450, textH), dialogMessage, "dialogstring");

    float btnY = screenH/2+boxH_2-70;
    // Mouse-confirm dialogs use the Special ids, which have no navigation links.
    string yesID = dialogRequiresMouseConfirm ? ID_DialogSpecialYes : ID_DialogYes;
    string noID = dialogRequiresMouseConfirm ? ID_DialogSpecialNo : ID_DialogNo;

    if(this.dialogIsSingleButton)
    {
      if(DoButton(new Rect(boxX-75, btnY, 150, 50), "OK", "MenuButtonSmall", yesID))
      {
        dialogResponse = true;
        showingModalDialog = false;
      }
    }else
    {
      if(DoButton(new Rect(boxX-50-150, btnY, 150, 50), "YES", "MenuButtonSmall", yesID))
      {
        dialogResponse = true;
        showingModalDialog = false;
      }

      if(DoButton(new Rect(boxX+50, btnY, 150, 50), "NO", "MenuButtonSmall", noID))
      {
        dialogResponse = false;
        showingModalDialog = false;
      }
    }

    if(!showingModalDialog)
    {
      AutoSetFocusedButton();
    }

    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Window callback for the options panel. Slider changes apply to the music generator and
  /// GameState's options at once, and Done writes the options through SerializeOptions.
  /// </summary>
  void DrawOptionsPanel(int windowID)
  {
    float screenW = guiW;
    float screenH = guiH;
    drawingWindowLayer = WINDOW_ID_OPTIONSPANEL;

    float boxW = 500;
    float boxW_2 = boxW/2;
    float boxH = 400;
    float boxH_2 = boxH/2;
    float boxY = screenH/2-boxH_2;
    float boxX = screenW/2;

    GUI.Box(new Rect(0,0, screenW, screenH), string.Empty);
    GUI.Box(new Rect(screenW/2-boxW_2, screenH/2-boxH_2, boxW, boxH), string.Empty, "PopupBG");
    float yPos = boxY+30;
    GUI.Label(new Rect(boxX-225, yPos, 450, 60), "OPTIONS", "GuiLarge");

    yPos += 80;
    GUI.Label(new Rect(boxX-100, yPos, 200, 30), "Music Volume:", "GuiMedium");
    float oldMusicVol = mPlayer.MusicGenerator().UserMusicVolume;
    yPos += 30;
    float newMusicVol = DoHorizontalSlider(new Rect(boxX-100, yPos, 200, 60), oldMusicVol, 0, 1, ID_Options_MusicVol);
    if(newMusicVol != oldMusicVol)
    {
      mPlayer.MusicGenerator().SetMusicVolume(newMusicVol);
      GameState.Instance().mOptions.mMusicVolume = newMusicVol;
    }

    yPos += 50;
    GUI.Label(new Rect(boxX-100, yPos, 200, 30), "SFX Volume:", "GuiMedium");

    float oldSFXVol = mPlayer.MusicGenerator().SFXVolume;
    yPos += 30;
    float newSFXVol = DoHorizontalSlider(new Rect(boxX-100, yPos, 200, 60), oldSFXVol, 0, 1, ID_Options_FXVol);
    if(newSFXVol != oldSFXVol)
    {
      mPlayer.MusicGenerator().SetSfxVolume(newSFXVol);
      GameState.Instance().mOptions.mSfXVolume = newSFXVol;
    }

    if(DoButton(new Rect(boxX-75, screenH/2+boxH_2-70, 150, 50), "Done", "MenuButtonSmall", ID_Options_Done))
    {
      ToggleOptionsPanel(false);
      AutoSetFocusedButton();
      GameState.Instance().SerializeOptions(true);
    }

    drawingWindowLayer = WINDOW_ID_DEFAULT;
  }

  /// <summary>
  /// Do a modal dialog that stops input to the game world
  /// </summary>
  /// <param name='message'>
  /// The message the dialog will show. The yes button will be highlighted.
  /// </param>
  public void DoModalDialog(string title, string message, bool singleButton = false, bool requireMouseConfirm = false)
  {
    // Resets dialogResponse to false so a coroutine never reads an answer from an earlier dialog.
    // Focus goes to Yes, or to Special No for mouse-confirm dialogs so the action key can only
    // decline.
    dialogIsSingleButton = singleButton;
    showingModalDialog = true;
    dialogMessage = message;
    dialogTitle = title;
    dialogResponse = false;
    dialogRequiresMouseConfirm = requireMouseConfirm;
    if(requireMouseConfirm)
    {
      SetFocusedButton(ID_DialogSpecialNo);
    }else
    {
      SetFocusedButton(ID_DialogYes);
    }
  }

  /// <summary>
  /// Unpauses before leaving so the player, music and audio listener are running again on the main
  /// menu.
  /// </summary>
  IEnumerator DoQuitToMainMenuDialog()
  {
    DoModalDialog("Quit To Main?", "Do you want to quit your current game and return to the main menu?");
    while(showingModalDialog)
    {
      yield return new WaitForEndOfFrame();
    }

    if(dialogResponse)
    {
      SetPaused(false);
      GameState.Instance().NotifyPlayerMainMenu();
    }
  }

  IEnumerator DoQuitGameDialog()
  {
    DoModalDialog("Quit Game?", "Do you really want to quit Race The Sun?");
    while(showingModalDialog)
    {
      yield return new WaitForEndOfFrame();
    }

    if(dialogResponse)
    {
      Application.Quit();
    }
  }

  /// <summary>
  /// Sends the escaped address in a GET request. A response counts as success only if its body
  /// contains "successful". Any response that arrives dismisses the signup prompt for good through
  /// DismissEmailDialog(true); a transport error sets Fail and leaves the popup open for another
  /// try.
  /// </summary>
  IEnumerator DoEmailSubscribe()
  {
    mEmailState = EmailSignupState.WaitingForServer;

    string url = "http://game-studio.example/mail/subscribe_service.php?password=YOUR_SUBSCRIBE_PASSWORD&email=" + WWW.EscapeURL(emailString) + "&list_ids=2";


    WWW www = new WWW(url);
    yield return www;
    if(www.error == null)
    {
      Debug.Log("WWW Ok!: " + www.text);

      bool success = www.text.Contains("successful");
      if(success)
      {
        mEmailState = EmailSignupState.Success;
      }else
      {
        mEmailState = EmailSignupState.Fail;
      }

      SetFocusedButton(ID_DialogYes);
      GameState.Instance().DismissEmailDialog(true);
    }else
    {
      mEmailState = EmailSignupState.Fail;
      Debug.Log("WWW Error from email signup: " + www.error);
    }

    yield break;
  }

  /// <summary>
  /// Outside the editor, losing window focus during an unpaused round pauses the game.
  /// </summary>
  void OnApplicationFocus(bool focus)
  {
    if(!Application.isEditor)
    {
      if(!focus && bPaused == false && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
      {
        Debug.Log("Pausing because Unity window Lost focus");
        SetPaused(true);
      }
    }
  }

  /// <summary>
  /// Does nothing when the state is unchanged. Pausing moves focus to Resume and hides the stats
  /// slideout; the player, music and global AudioListener all follow, and the controller mode is
  /// refreshed.
  /// </summary>
  public void SetPaused(bool paused)
  {
    if(paused != this.bPaused)
    {
      bPaused = paused;

      if(paused)
      {
        SetFocusedButton(ID_Pause_Resume);
      }

      showingStatsSlideout = false;
      mPlayer.SetPaused(paused);
      mPlayer.MusicGenerator().SetPaused(paused);
      AudioListener.pause = paused;

      mPlayer.obtaNoControl.UpdateControlMode();
    }
  }

  /// <summary>
  /// Runs before OnGUI each frame. It re-lays out after a resize, moves menu focus and pauses if
  /// fullscreen was dropped during play. It then latches this frame's action press for the draw
  /// code and handles the pause key once the debounce has passed.
  /// </summary>
  void Update()
  {
    if(UnityEngine.Screen.width != mLastScreenWidth || UnityEngine.Screen.height != mLastScreenHeight)
    {
      this.NotifyResolutionChange();
    }

    HandleDirectionalInput();

    bool isFullscreen = Screen.fullScreen;
    if(!bPaused && !isFullscreen && mLastFullscreenSetting && mGameState.mCurrentState == CurrentGameState.GS_Playing)
    {
      mLastFullscreenSetting = false;
      Debug.Log("Pausing due to fullscreen exit");
      SetPaused(true);
      stateDebounce = Time.realtimeSinceStartup + 0.1f;
    }
    mLastFullscreenSetting = isFullscreen;

    // Cleared first so an action press lasts exactly one frame, whether it came from the
    // MenuAction button or the phone controller.
    bPendingActionPress= false;
    if(Input.GetButtonDown("MenuAction"))
    {
      bPendingActionPress = true;
    }

    //BM take-in.
    if(mPlayer.obtaNoControl.IsPendingMenuAction())
    {
      bPendingActionPress = true;
      mPlayer.obtaNoControl.ClearPendingMenuAction();
    }

    UpdateFloatingText();
    bool pauseBtn = Input.GetButtonDown("Pause");

    if(Time.realtimeSinceStartup > stateDebounce && pauseBtn && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
    {
      Debug.Log("User set pause: " + (!bPaused));
      SetPaused(!bPaused);
    }
  }

  /// <summary>
  /// Walks backward so RemoveAt does not skip the next entry. Labels rise by 0.1 of the screen
  /// height per second, since y grows downward; over the 0.75 s life that is 0.075 of the height.
  /// </summary>
  void UpdateFloatingText()
  {
    float dt = Time.deltaTime;
    for(int i = mFloatingText.Count-1; i >= 0; --i)
    {
      mFloatingText[i].mLifeLeft -= dt;

      if(mFloatingText[i].mLifeLeft <= 0)
      {
        mFloatingText.RemoveAt(i);
        continue;
      }

      float textMoveSpeed = 0.1f;
      mFloatingText[i].mPos -= Vector2.up*dt*textMoveSpeed; 
    }
  }

  void DrawFloatingText(float w, float h)
  {
    foreach(FloatingHudText text in mFloatingText)
    {

      float x = w*text.mPos.x;
      float y = h*text.mPos.y;

      GUI.Label(new Rect(x, y, 100, 50), text.mText, "playermessage");

    }
  }

  /// <summary>
  /// screenPos is given as fractions of the whole GUI area, such as (0.5, 0.5) for its centre; each
  /// label starts with the full 0.75 s lifetime.
  /// </summary>
  public void AddFloatingText(Vector2 screenPos, string text)
  {
    FloatingHudText floatText = new FloatingHudText(screenPos, text, 1);
    mFloatingText.Add(floatText);
  }

  /// <summary>
  /// Returns true unconditionally.
  /// </summary>
  public static bool IsDemo()
  {
    return true;
  }
}
