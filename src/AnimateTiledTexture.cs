using UnityEngine;
using System.Collections;

// Animate the to scroll a texture atlas for faking "tile" or "sprite" animation.
class AnimateTiledTexture : MonoBehaviour {
  
  public int columns = 2;
  public int rows = 2;
  public float framesPerSecond = 10f;
  
  public Material material;
  
  private int index = 0;
  private IEnumerator coroutine;
 
  void Awake()
  {
    // The iterator is created once, so disabling and re-enabling resumes the same sequence with
    // index kept. StopCoroutine needs this same object to stop it.
    coroutine = updateTiling();
 
    // set the scale of the texture -- only needs to be done once unless
    // the texture changes.  This is more efficient, but doesn't allow
    // for the scale to be animated.
    Vector2 size = new Vector2 (1.0f/columns, 1.0f/rows);
    material.SetTextureScale ("_Mask", size);
  }
 
  // Update the texture's offset
  IEnumerator updateTiling()
  {
    while (true)
    {
      // Move to the next index
      index++;
      // Wraps after the last cell, so frames run 1, 2, ..., rows*columns-1, 0. Frame 0 is shown
      // last in each cycle.
      if (index >= rows * columns) index = 0;
 
      // build offset
      // v coordinate is the bottom of the image in opengl so we need to invert.
      Vector2 offset = new Vector2 ((float)index / columns - index / columns, 1.0f - 1.0f / rows - (float)(index / columns) / rows);
      material.SetTextureOffset ("_Mask", offset);
 
      // The frame delay is read every step, so changing framesPerSecond takes effect on the next
      // frame. Zero would make the wait infinite.
      yield return new WaitForSeconds(1f / framesPerSecond);
    }
  }
 
  void OnEnable()
  {
    StartCoroutine(coroutine);
  }
 
  void OnDisable()
  {
    StopCoroutine(coroutine);
  }
}
