/*
 * Keeps character unlock state across sessions by storing the character records as JSON in
 * CharacterInfo.dat under the persistent data path. The first instance to run Init becomes the
 * static instance, snapshots the editor records and loads the file. After loading, the Characters
 * components and characterInfoObjects hold the same record objects, so an unlock made through
 * either one is saved on quit or pause. DeleteLocalConfiguration removes the file and restores the
 * editor values.
 */
using UnityEngine;
using System.IO;
using System;


[DisallowMultipleComponent]
public class CharacterPersistenceHelper : MonoBehaviour {

    [HideInInspector]
    public static CharacterPersistenceHelper instance;
    public CharacterInfo[] Characters;
    
    private const string fileName = "/CharacterInfo.dat";
    //local configuration
    private CharacterInfoSerialisable[] characterInfoObjects;
    //app start configuration as defined in the editor
    private CharacterInfoSerialisable[] characterInfoObjectsInitialValues;



    void Awake() {
		Init();
    }

	public void Init() {
		// Later instances and repeated calls return here, so the snapshot and the load happen
		// once.
		if (instance != null) {
			return;
		}
		instance = this;
		
		//save default values
		characterInfoObjectsInitialValues = new CharacterInfoSerialisable[Characters.Length];
		
		for (int i = 0; i < Characters.Length; i++) {
			// Copies: a purchase changes the Characters entries, not the editor values.
			characterInfoObjectsInitialValues[i] = new CharacterInfoSerialisable(Characters[i].CharacterInfoSerialisable);
		}
		
		loadLocalConfiguration();

	}

    public CharacterInfo getCharacterWithId(Int32 id) {
        CharacterInfo ret = null;
        foreach (CharacterInfo ci in Characters) {
            if (ci.CharacterInfoSerialisable.Id == id) {
                ret = ci;
                break;
            }
        }
        return ret;
    }

    public int getScreenIndexForId(Int32 id) {
        // An unknown id gives 0, the same index as the first character.
        int ret = 0;
        for (int i = 0; i < Characters.Length; i++) {
            if (Characters[i].CharacterInfoSerialisable.Id == id) {
                ret = i;
                break;
            }
        }
        return ret;
    }


    void mergeEditorAndLocalConfigurations(CharacterConfiguration loadedConfiguration) {
        characterInfoObjects = new CharacterInfoSerialisable[Characters.Length];
        for (int i = 0; i < Characters.Length; i++) {
						// Name, price and id always come from the editor; only IsUnlocked comes
						// from the file, and a character missing from the file stays locked.
						CharacterInfoSerialisable newObj = new CharacterInfoSerialisable();
						newObj.Name = Characters[i].CharacterInfoSerialisable.Name;
						newObj.PurchacePrice = Characters[i].CharacterInfoSerialisable.PurchacePrice;
						newObj.Id = Characters[i].CharacterInfoSerialisable.Id;
						
            CharacterInfoSerialisable loadedObj = loadedConfiguration.GetCharacterWithId(newObj.Id);
            if (loadedObj != null) {
                newObj.IsUnlocked = loadedObj.IsUnlocked;
            }
           
		    characterInfoObjects[i] = newObj;
		    // Replacing the component's record makes both arrays share each new object.
		    Characters[i].CharacterInfoSerialisable = newObj;
		}

	}


	void loadLocalConfiguration() {
		CharacterConfiguration loadedConfiguration = null;
		if (File.Exists((Application.persistentDataPath + fileName))) {
			try {
				// FromJsonOverwrite fills an existing object, so one is created first; any read or
				// parse exception discards it, and the editor values are used instead.
				loadedConfiguration = new CharacterConfiguration(null);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(Application.persistentDataPath + fileName), loadedConfiguration);
			}
			catch (Exception) {
				loadedConfiguration = null;
			}
		}
		if (loadedConfiguration != null && loadedConfiguration.Characters != null) {
            mergeEditorAndLocalConfigurations(loadedConfiguration);
		}
        else {
            characterInfoObjects = new CharacterInfoSerialisable[Characters.Length];
            for (int i = 0; i < Characters.Length; i++) {
                // Without a usable file, the editor records themselves are shared rather than
                // copied.
                characterInfoObjects[i] = Characters[i].CharacterInfoSerialisable;
            }
        }

	}
	
	void saveLocalConfiguration() {
		File.WriteAllText(Application.persistentDataPath + fileName, JsonUtility.ToJson(new CharacterConfiguration(characterInfoObjects)));
	}

	/// <summary>
	/// Each character gets a fresh copy of its snapshot, so later changes never alter the snapshot;
	/// the file is written again at the next quit or pause.
	/// </summary>
	public void DeleteLocalConfiguration() {
		File.Delete(Application.persistentDataPath + fileName);
        for (int i = 0; i < Characters.Length; i++) {
            CharacterInfoSerialisable newObj = new CharacterInfoSerialisable(characterInfoObjectsInitialValues[i]);
            Characters[i].CharacterInfoSerialisable = newObj;
            characterInfoObjects[i] = newObj;
        }

	}


    void OnApplicationQuit() {
		saveLocalConfiguration();
    }

    void OnApplicationPause(bool paused) {
        if (paused) {
            saveLocalConfiguration();
        }
    }

}




[Serializable]
public class CharacterConfiguration {

    public CharacterInfoSerialisable[] Characters;

    public CharacterConfiguration(CharacterInfoSerialisable[] characters) {
        Characters = characters;
    }

    public CharacterInfoSerialisable GetCharacterWithId(Int32 id) {
        CharacterInfoSerialisable ret = null;
        // Returns null when no record has the id; the caller checks Characters for null before
        // calling this.
        foreach(CharacterInfoSerialisable ci in Characters) {
            if (ci.Id == id) {
                ret = ci;
                break;
            }
        }
        return ret;
    }

}
