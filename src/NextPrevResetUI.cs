/*
 * Scene navigation by build index: next and previous wrap around the build list, and Reload
 * reloads the active scene by name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class NextPrevResetUI : MonoBehaviour {

	public void LoadNext() {
        Scene scene = SceneManager.GetActiveScene();
        int nextScene = scene.buildIndex + 1;

        // Example with 5 scenes: next from index 4 wraps to 0, and previous from index 0 wraps to
        // 4.
        if (nextScene > SceneManager.sceneCountInBuildSettings - 1)
        {
            nextScene = 0;
        }
		SceneManager.LoadScene (nextScene);
	}

	public void LoadPrevious() {
		Scene scene = SceneManager.GetActiveScene();
		int previousScene = scene.buildIndex - 1;

        if (previousScene < 0)
        {
            previousScene = SceneManager.sceneCountInBuildSettings - 1;
        }
        SceneManager.LoadScene (previousScene);
	}

	public void Reload() {
		SceneManager.LoadScene (SceneManager.GetActiveScene().name);
	}

}
