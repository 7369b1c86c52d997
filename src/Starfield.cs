/*
 * Draws a parallax star field from particles placed by hand, with the field following the main
 * camera. Start places m_starCount stars at random in an 80 by 80 square. Each Update moves the
 * object to the camera's x and y and shifts every star against the camera's motion, scaled by the
 * star's size. Stars that leave the square are moved to a random point on one of its edges, and
 * the array is then pushed back into the particle system.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The star field represents the stars in battle. Their positions are taken from the camera during battle.
/// </summary>
public class Starfield : MonoBehaviour
{
    private const float StarDepth = 20;
    [SerializeField]
    private int m_starCount = 250;
    [SerializeField]
    private float m_starMinSize;
    [SerializeField]
    private float m_starMaxSize;
    [SerializeField]
    private float m_movementMultiplier = 4;
    [SerializeField]
    private bool m_rotate;

    [SerializeField]
    private List<Color> m_starColors = new List<Color>();

    private ParticleSystem.Particle[] _points;
    private Vector3 _oldCamPos;
    private ParticleSystem _particleSystem;
    private Transform _transform;
    private Transform _cameraTransform;
    /// <summary>
    /// Spans -40 to 40 on x and y; stars are placed in this square and wrapped back into it.
    /// </summary>
    private Rect _rect = new Rect(-40, -40, 80, 80);

    // Use this for initialization
    private void Start()
    {
        _transform = GetComponent<Transform>();
        _cameraTransform = Camera.main.GetComponent<Transform>();
        _oldCamPos = _cameraTransform.position;
        _particleSystem = GetComponent<ParticleSystem>();
        CreateStars();
    }

    /// <summary>
    /// Create the star positions.
    /// </summary>
    private void CreateStars()
    {
        _points = new ParticleSystem.Particle[m_starCount];

        for (int i = 0; i < m_starCount; i++)
        {
            _points[i].position = new Vector3(
                _rect.x + (_rect.width * Random.value),
                _rect.y + (_rect.height* Random.value), StarDepth);
             // Gives each star 1000 seconds of life, so the hand-set particles don't expire soon.
             _points[i].remainingLifetime = 1000;
            _points[i].startLifetime = 1000;
            _points[i].startSize = Random.Range(m_starMinSize, m_starMaxSize);
            // m_starColors needs at least one colour. The int overload of Random.Range excludes
            // its upper bound, so each index it returns is valid.
            _points[i].startColor = m_starColors[Random.Range(0, m_starColors.Count)];
            
            if (m_rotate)
            {
                _points[i].rotation = Random.Range(-180f, 180f);
            }
        }

        GetComponent<ParticleSystem>().SetParticles(_points, _points.Length);
    }

    /// <summary>
    /// Update the star field points.
    /// </summary>
    private void Update()
    {
        Vector3 pos = _cameraTransform.position;
        pos.z = 0;

        _transform.position = pos;

        Vector3 movement = (pos - _oldCamPos) * m_movementMultiplier;
        _oldCamPos = pos;
        // _oldCamPos first holds the camera's full position from Start, so the z difference is
        // zeroed here. The x and y move is scaled: a move of 0.5 with multiplier 4 gives 2.
        movement.z = 0;

        for (var i = 0; i < m_starCount; i++)
        {
            Vector3 point = _points[i].position;

            // A star outside the square first gets a random point inside it. A coin flip then
            // picks x or y, and that coordinate is snapped to one of the two edges, so the star
            // re-enters at the border.
            if (!_rect.Contains(point))
            {
                point.x = Random.Range(_rect.x, _rect.x+_rect.width);
                point.y = Random.Range(_rect.y, _rect.y+_rect.height);


                if (Random.value > 0.5f)
                {
                    point.x = (Random.value > 0.5f) ? _rect.x : (_rect.x+_rect.width);
                }
                else
                {
                    point.y = (Random.value > 0.5f) ? _rect.y : (_rect.y+_rect.height);
                }

                _points[i].position = point;
            }

            // Parallax: a star of half m_starMaxSize moves half the scaled camera motion, opposite
            // to it, and a star of full size moves all of it. m_starMaxSize must be above zero.
            // Wrapped stars are shifted in the same frame.
            _points[i].position -= movement * (_points[i].startSize / m_starMaxSize);
        }

        _particleSystem.SetParticles(_points, _points.Length);
    }
}
