/*
 * Makes the first child's particles emit from this object's mesh. Each particle collision replays
 * them, and when resetAnimOnCollision is set and they are playing, ParticleTools resets them
 * first.
 */
using UnityEngine;

public class Window : MonoBehaviour {

    [SerializeField]
    private bool resetAnimOnCollision = true;

    ParticleSystem system;
    
	void Start () {

        system = transform.GetChild(0).GetComponent<ParticleSystem>();

        ParticleSystem.ShapeModule shape = system.shape;
        shape.meshRenderer = GetComponent<MeshRenderer>();
    }

    void OnParticleCollision()
    {
        if (resetAnimOnCollision && system.isPlaying)
        {
            system.Stop();
            ParticleTools.ResetParticles(system);
        }

        system.Play();
    }
}
