/*
 * Steps through scenes by build index: goToNextScene loads the next scene, wrapping from the last
 * to index 0, and reloadScene loads the active scene again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadNextLevelUiController : MonoBehaviour {


	public void goToNextScene(){

        var scene = SceneManager.GetActiveScene();

        if (scene.buildIndex < SceneManager.sceneCountInBuildSettings - 1)
        {
            SceneManager.LoadScene(scene.buildIndex + 1);
        } 
        else
        {
            SceneManager.LoadScene(0);
        }
        
	}

	public void reloadScene(){
		SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
	}

}
