/*
 * Plays a ship's warp effect with rotating lights, particles and a sound. RampUp starts the light
 * ramp and the audio, RampDown plays the ramp backwards after a splash burst, and Kill turns the
 * lights off. SetState does the one-off work of each change, and Update animates the current state
 * every frame from the _time counter. SetSize gives the ship's size, which sets where particles
 * appear and how large ramp particles are.
 */
using System;
using System.Collections.Generic;
using Audio;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Contains logic and behaviour for the warp effect in battle.
/// </summary>
public class WarpEffect : MonoBehaviour
{
    /// <summary>
    /// In Update, Idle does nothing, RampUp counts _time up from 0, and RampDown counts it down
    /// from m_rampDownDuration.
    /// </summary>
    private enum WarpState
    {
        Idle,
        RampUp,
        RampDown
    }

    [SerializeField]
    private Gradient m_lightColorGradient;

    [SerializeField]
    private AnimationCurve m_rotationSpeed;

    [SerializeField]
    private AnimationCurve m_rotationSpeedRampDown;

    /// <summary>
    /// Number of particles in each splash burst.
    /// </summary>
    [SerializeField]
    private int m_particleCount;

    [SerializeField]
    private float m_intensity;

    [SerializeField]
    private float m_rampUpDuration;

    [SerializeField]
    private float m_rampDownDuration;

    /// <summary>
    /// Spawn chance per frame at full ramp, scaled by progress; m_particleRampDownRate works the
    /// same way while ramping down.
    /// </summary>
    [SerializeField]
    private float m_particleRampUpRate;

    [SerializeField]
    private float m_particleRampDownRate;

    [SerializeField]
    private List<Light> m_lights;

    [SerializeField]
    private ParticleSystem m_particleSystem;

    [SerializeField]
    private ParticleSystem m_particleSplashSystem;

    [SerializeField]
    private Transform m_lightsContainer;

    [SerializeField]
    private AudioClip m_audioClip;

    /// <summary>
    /// Particle spawn area in local units, until SetSize replaces it with the ship's size plus
    /// padding.
    /// </summary>
    private IntVector2 _size = new IntVector2(3, 8);
    private float _time;
    private WarpState _currentState;

    /// <summary>
    /// Kill the warp effect.
    /// </summary>
    public void Kill()
    {
        // Only switches the lights off; particles already emitted keep playing.
        SetState(WarpState.Idle);
    }

    /// <summary>
    /// Warp effect will ramp up.
    /// </summary>
    public void RampUp()
    {
        // A repeated RampUp is ignored, so the sound and the ramp don't restart. RampDown and Kill
        // always re-enter their state.
        if (_currentState == WarpState.RampUp)
        {
            return;
        }

        SetState(WarpState.RampUp);
    }

    /// <summary>
    /// Warp effect will ramp down.
    /// </summary>
    public void RampDown()
    {
        SetState(WarpState.RampDown);
    }

    /// <summary>
    /// Set the warp effect state to the one specified.
    /// </summary>
    /// <param name="state"> State to switch to.</param>
    private void SetState(WarpState state)
    {
        _currentState = state;
        switch (_currentState)
        {
            case WarpState.Idle:
                foreach (var mLight in m_lights)
                {
                    mLight.enabled = false;
                }

                break;

            case WarpState.RampDown:
                // Starting at the full duration makes the ramp-down run its curve and the gradient
                // from their end back to 0.
                _time = m_rampDownDuration;
                SpawnSplashParticles(m_particleCount);
                foreach (var mLight in m_lights)
                {
                    mLight.enabled = true;
                }

                break;

            case WarpState.RampUp:
                BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsGeneric, m_audioClip, 0f);
                _time = 0;

                foreach (var mLight in m_lights)
                {
                    mLight.enabled = true;
                }
                break;
        }
    }

    /// <summary>
    /// Updates the warp effect state every frame.
    /// </summary>
    private void Update()
    {
        switch (_currentState)
        {
            case WarpState.RampUp:
                _time += Time.deltaTime;
                // Progress from 0 to 1 over the ramp: with a 2 second ramp, 0.5 seconds in gives t
                // = 0.25.
                float t = Mathf.Clamp01(_time / m_rampUpDuration);
                // The curve gives degrees per second, and multiplying by deltaTime keeps the spin
                // rate independent of frame rate.
                m_lightsContainer.transform.Rotate(0, 0, Time.deltaTime * m_rotationSpeed.Evaluate(t));

                Color color = m_lightColorGradient.Evaluate(t);
                foreach (var mLight in m_lights)
                {
                    // The gradient's alpha scales the intensity, so a transparent key dims the
                    // lights, while the colour comes from the gradient too.
                    mLight.intensity = m_intensity * color.a;
                    mLight.color = color;
                }

                // This is a chance per frame, so the spawn rate follows the frame rate. With a
                // rate of 0.5 at t = 0.5, a particle appears on about a quarter of frames.
                if (Random.value < m_particleRampUpRate * t)
                {
                    SpawnRampParticle();
                }

                // The state stays RampUp and _time returns to 0, so the ramp and its splash burst
                // repeat every m_rampUpDuration until RampDown or Kill.
                if (_time > m_rampUpDuration)
                {
                    _time = 0;
                    SpawnSplashParticles(m_particleCount);
                }

                break;

            case WarpState.RampDown:
                _time -= Time.deltaTime;
                float s = Mathf.Clamp01(_time / m_rampDownDuration);
                m_lightsContainer.transform.Rotate(0, 0, Time.deltaTime * m_rotationSpeedRampDown.Evaluate(s));

                Color rampDownColor = m_lightColorGradient.Evaluate(s);
                foreach (var light in m_lights)
                {
                    light.intensity = m_intensity * rampDownColor.a;
                    light.color = rampDownColor;
                }

                if (Random.value < m_particleRampDownRate * s)
                {
                    // Emits with the system's own settings, not at the ship-area position that
                    // ramp-up particles get.
                    m_particleSystem.Emit(1);
                }

                // Once the countdown passes zero, the effect goes Idle and its lights switch off.
                if (_time < 0)
                {
                    _time = 0;
                    SetState(WarpState.Idle);
                }

                break;

            case WarpState.Idle:
                break;
        }
    }

    /// <summary>
    /// Spawn the number of particles given.
    /// </summary>
    /// <param name="count"> How many particles to spawn.</param>
    private void SpawnSplashParticles(int count)
    {
        // Size, lifetime and colour come from the splash system's main module; only the position
        // changes per particle.
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            velocity = Vector3.zero,
            startSize = m_particleSplashSystem.main.startSizeMultiplier,
            startLifetime = m_particleSplashSystem.main.startLifetimeMultiplier,
            startColor = m_particleSplashSystem.main.startColor.color
        };

        for (var i = 0; i < count; i++)
        {
            emitParams.position = RandomParticlePosition;
            m_particleSplashSystem.Emit(emitParams, 1);
        }
    }

    /// <summary>
    /// Spawns a single ramp particle.
    /// </summary>
    private void SpawnRampParticle()
    {
        // Ship height scales the size: the default height of 8 gives 8/14 of the base size, and a
        // height of 14 gives the full size. Up to 2 is then added at random.
        float size = m_particleSystem.main.startSizeMultiplier * (_size.y / 14f);
        size += Random.Range(0f, 2f);

        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
        {
            position = RandomParticlePosition,
            velocity = Vector3.zero,
            startSize = size,
            startLifetime = m_particleSystem.main.startLifetimeMultiplier,
            startColor = m_particleSystem.main.startColor.color
        };

        m_particleSystem.Emit(emitParams, 1);
    }

    /// <summary>
    /// Gets the ramp up duration of the component.
    /// </summary>
    public float RampUpDuration
    {
        get
        {
            return m_rampUpDuration;
        }
    }

    /// <summary>
    /// Set the size of the ship in the warp effect. This will adjust lighting.
    /// </summary>
    /// <param name="size"> Resultant size of the ship.</param>
    public void SetSize(IntVector2 size)
    {
        _size = size;
        // Pads the spawn area by 2 on x and 1 on y, so a ship of 4 by 13 gives 6 by 14.
        _size.x += 2;
        _size.y += 1;
    }

    /// <summary>
    /// Calculate a random particle position for spawning.
    /// </summary>
    private Vector3 RandomParticlePosition
    {
        get
        {
            // Picks a point uniformly in a _size rectangle centred on this object. With the
            // default 3 by 8, x lies in -1.5..1.5 and y in -4..4, and TransformPoint converts the
            // point to world space.
            float x = Random.Range(-_size.x / 2f, _size.x / 2f);
            float y = Random.Range(-_size.y / 2f, _size.y / 2f);
            return transform.TransformPoint(new Vector3(x, y));
        }
    }
}
