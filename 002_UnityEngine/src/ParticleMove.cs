/*
 * Each frame, steers every live particle along the points polyline, with particles emitted from
 * this object's MeshRenderer. The fraction of a particle's life already used picks a segment, and
 * its velocity is set along that segment scaled by speed. Particles that are past the last segment
 * are killed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleMove : MonoBehaviour
{
    public float speed;

    public List<Vector3> points;

    private ParticleSystem m_ParticleSystem;

    private ParticleSystem.Particle[] m_Particles;

    private void Awake()
    {
        m_ParticleSystem = gameObject.GetComponent<ParticleSystem>();
    }
    private void Start()
    {
        
    }

    private void OnEnable()
    {
        m_ParticleSystem.Play();
    }

    private void Update()
    {
        if (m_ParticleSystem != null)
        {
            MoveTo();
        }
    }

    private void MoveTo()
    {
        var mShape = m_ParticleSystem.shape;
        mShape.shapeType = ParticleSystemShapeType.MeshRenderer;
        mShape.meshRenderer = GetComponent<MeshRenderer>();


        m_Particles = new ParticleSystem.Particle[m_ParticleSystem.main.maxParticles];
        int liveCount = m_ParticleSystem.GetParticles(m_Particles);
        for (int i = 0; i < liveCount; i++)
        {
            // With 4 points, a particle at 60% of its lifetime gets d = floor(0.6*4) = 2 and moves
            // from points[2] toward points[3]. At 75% or more d = 3, and the particle is removed.
            int d = Mathf.FloorToInt((m_Particles[i].startLifetime - m_Particles[i].remainingLifetime) / m_Particles[i].startLifetime * points.Count);
            if (d >= 0 && d < points.Count-1)
            {
                Vector3 dir = points[d + 1] - points[d];
                m_Particles[i].velocity = dir * (1f * speed);

            }
            else
            {
                m_Particles[i].remainingLifetime = 0;
            }
        }
        m_ParticleSystem.SetParticles(m_Particles, liveCount);
    }
}
