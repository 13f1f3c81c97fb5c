/*
 * Emits a single burst of 25 particles from the assigned system.
 */
using UnityEngine;

public class SplashStartParticles : MonoBehaviour {


    public ParticleSystem bloodPS;

    public void StartParticles()
    {
        bloodPS.Emit(25);
    }

}
