/*
 * Persistent singleton service locator: each controller registers itself once and later lookups
 * return that instance. LevelLoadingManager and SoundController are created on demand when none
 * has registered, while the other getters log and return null. It also hands out rotating level
 * indices that start at a random choice. Four of the references are static, so they are shared by
 * every Grid component.
 */
using UnityEngine;

public class Grid : PrefabSingleton<Grid> {
	
	static private LevelLoadingManager _levelLoadingManager;
	static private SoundController _soundController;
	public GameObject SoundControllerPrefab;
	static private GameUIController _gameUIController;
	static private GameCenterHelper _gameCenterHelper;
	private IAPController _IAPController;
	private AdController _adController;
	private PlayerPrefsHelper _playerPrefsHelper;
	private AnalyticsController _analyticsController;


	//random level loading :^)
	bool didChooseForestDestroyer;
	bool didChooseDungeonDestroyer;
	
	int forestDestroyerIndex;
	int dungeonDestroyerIndex;

	void Awake() {
		// Only the component on the Instance object survives; other copies remove themselves, and
		// the kept one persists across scene loads.
		if(Grid.Instance.gameObject!=gameObject) {
			Destroy(this);
		} else {
			DontDestroyOnLoad(this);
		}
	}
	
	/// <summary>
	/// First registration wins: later calls return false and leave the stored manager unchanged.
	/// </summary>
	public bool RegisterLevelLoadingManager(LevelLoadingManager llm) {
		if(_levelLoadingManager==null) {
			_levelLoadingManager = llm;
			Debug.Log("GRID: registered Level Loading Manager!");
			return true;
		}
		Debug.Log("GRID: Tried to register another Level Loading Manager");
		return false;
	}
	
	public LevelLoadingManager LevelLoadingManager {
		get {
			if(_levelLoadingManager==null) {
				Debug.Log("GRID: Creating Level Loading Manager!");
				// Creates a bare object with the component when nothing registered first, so this
				// getter never returns null.
				GameObject g = new GameObject("LevelLoadingManager");
				_levelLoadingManager = g.AddComponent<LevelLoadingManager>();
			}
			return _levelLoadingManager;
		}
	}
	
	public bool RegisterSoundController(SoundController sm) {
		if(_soundController==null) {
			_soundController = sm;
			Debug.Log("GRID: registered  Sound Controller!");
			return true;
		}
		Debug.Log("GRID: Tried to register another Sound Controller!");
		return false;
	}
	
	public SoundController SoundController {
		get {
			if(_soundController==null) {
				Debug.Log("GRID: Creating Sound Controller from prefab!");
				// Requires SoundControllerPrefab to be assigned and to carry a SoundController
				// component.
				GameObject g = Instantiate(SoundControllerPrefab) as GameObject;
				_soundController = g.GetComponent<SoundController>();
				
			}
			return _soundController;
		}
	}

	public bool RegisterUIController(GameUIController uic) {
		if(_gameUIController == null) {
			_gameUIController = uic;
			Debug.Log("GRID: registered UI Controller!");
			return true;
		}
		Debug.Log ("GRID: Tried to register another UI Controller!");
		return false;
	}


	/// <summary>
	/// Unlike the two getters above, this and the following getters log and return null when
	/// nothing has registered.
	/// </summary>
	public GameUIController GameUIController {
		get {
			if(_gameUIController == null) {
				Debug.Log ("GRID: Trying to access non existing UI Controller!");
			}
			return _gameUIController;
		}
	}

	
	public bool RegisterGameCenterHelper(GameCenterHelper gch) {
		if(_gameCenterHelper==null) {
			_gameCenterHelper = gch;
			Debug.Log("GRID: registered GameCenterHelper!");
			return true;
		}
		Debug.Log("GRID: Tried to register another GameCenterHelper!");
		return false;
	}
	
	public GameCenterHelper GameCenterHelper {
		get {
			if(_gameCenterHelper==null) {
				Debug.Log("GRID: Trying to access non existing GameCenterHelper!");
			}
			return _gameCenterHelper;
		}
	}
	
	public bool RegisterIAPController(IAPController iapc) {
		if(_IAPController==null) {
			_IAPController = iapc;
			Debug.Log("GRID: registered IAP Controller!");
			return true;
		}
		Debug.Log("GRID: Tried to register another IAP Controller!");
		return false;
	}
	
	public IAPController IAPCcntroller {
		get {
			if(_IAPController==null) {
				Debug.Log("GRID: Trying to access non existing IAP Controller!");
			}
			return _IAPController;
		}
	}
	
	public bool RegisterAdController(AdController adc) {
		if(_adController==null) {
			_adController = adc;
			Debug.Log("GRID: registered AdController!");
			return true;
		}
		Debug.Log("GRID: Tried to register another AdController!");
		return false;
	}
	
	public AdController AdController {
		get {
			if(_adController==null) {
				Debug.Log("GRID: Trying to access non existing IAP Controller!");
			}
			return _adController;
		}
	}
	
	public bool RegisterPlayerPrefsHelper(PlayerPrefsHelper pph) {
		if(_playerPrefsHelper==null) {
			_playerPrefsHelper = pph;
			Debug.Log("GRID: registered PlayerPrefsHelper!");
			return true;
		}
		Debug.Log("GRID: Tried to register another PlayerPrefsHelper!");
		return false;
	}
	
	public PlayerPrefsHelper PlayerPrefsHelper {
		get {
			if(_playerPrefsHelper==null) {
				Debug.Log("GRID: Trying to access non existing PlayerPrefsHelper!");
			}
			return _playerPrefsHelper;
		}
	}

	public bool RegisterAnalyticsController(AnalyticsController ac) {
		if(_analyticsController==null) {
			_analyticsController = ac;
			Debug.Log("GRID: registered AnalyticsController!");
			return true;
		}
		Debug.Log("GRID: Tried to register another AnalyticsController!");
		return false;
	}
	
	public AnalyticsController AnalyticsController {
		get {
			if(_analyticsController==null) {
				Debug.Log("GRID: Trying to access non existing AnalyticsController!");
			}
			return _analyticsController;
		}
	}


	/// <summary>
	/// The first call picks a random index in [0, possibleOptions) because the integer Random.Range
	/// excludes its maximum. Later calls step forward and wrap, so with 3 options and a first pick
	/// of 1 the results run 1, 2, 0, 1.
	/// </summary>
	public int ForestDestroyerIndex(int possibleOptions) {
		if(!didChooseForestDestroyer) {
			forestDestroyerIndex = Random.Range(0, possibleOptions);
			didChooseForestDestroyer = true;
		} else {
			forestDestroyerIndex++;
			if(forestDestroyerIndex == possibleOptions) {
				forestDestroyerIndex = 0;
			}
		}
		return forestDestroyerIndex;
	}
	
	/// <summary>
	/// Same random-start, step-and-wrap scheme with its own state, so both sequences advance
	/// independently.
	/// </summary>
	public int DungeonDestroyerIndex(int possibleOptions) {
		if(!didChooseDungeonDestroyer) {
			dungeonDestroyerIndex = Random.Range(0, possibleOptions);
			didChooseDungeonDestroyer = true;
		} else {
			dungeonDestroyerIndex++;
			if(dungeonDestroyerIndex == possibleOptions) {
				dungeonDestroyerIndex = 0;
			}
		}
		return dungeonDestroyerIndex;
	}

}
