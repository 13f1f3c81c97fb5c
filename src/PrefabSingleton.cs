using UnityEngine;

/// <summary>
/// Instance gives the T in the loaded scenes, else one made from the prefab named after T under
/// Resources. Copies are the subclass's to remove (see Grid.Awake).
/// </summary>
public class PrefabSingleton<T> : MonoBehaviour where T : MonoBehaviour {

	static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<T>();
			}
			if (instance == null) {
				GameObject prefab = Resources.Load<GameObject>(typeof(T).Name);
				GameObject go = Instantiate(prefab);
				go.name = typeof(T).Name;
				instance = go.GetComponent<T>();
			}
			return instance;
		}
	}
}
