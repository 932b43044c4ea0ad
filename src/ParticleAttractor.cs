/*
 * Pulls the live particles of the attached system toward a point on each physics step. FixedUpdate
 * averages the last five fixed timesteps and reads the live particles into a buffer sized to the
 * system's maximum. It blends each velocity toward a speed-10 vector aimed at the target, ends
 * particles that come within 0.3 units, and writes the buffer back. The target comes from the
 * Transform when one is set, otherwise from targetVec.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleAttractor : MonoBehaviour
{
    public float speed = 5;
    private ParticleSystem ps;
    private ParticleSystem.Particle[] m_Particles;

    public Transform target;
    public Vector3 targetVec;

    int numParticlesAlive;

    private float[] m_frameHistory;
    private int m_frameHistoryCount = 5;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();

        // Sized once to maxParticles so GetParticles can fill it on every step without allocating.
        m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
        m_frameHistory = new float[m_frameHistoryCount];
        for( int i = 0; i < m_frameHistoryCount; i++ ) {
            m_frameHistory[i] = 0.02f;
        }
    }

    // Fixed update is called 1/0.02f per second
    void FixedUpdate()
    {
        float totalFrameTime = 0f;
        for( int i = 0; i < m_frameHistoryCount; i++ ) {
            // Shifts the history left by one slot and stores the current fixedDeltaTime in the
            // last slot, summing the values as it goes.
            if ( i == m_frameHistoryCount-1 ) {
                m_frameHistory[i] = Time.fixedDeltaTime;
            }
            else {
                m_frameHistory[i] = m_frameHistory[i+1];
            }
            totalFrameTime += m_frameHistory[i];
        }
        totalFrameTime /= m_frameHistoryCount;
        if (target != null)
        {
            targetVec = target.position;
        }
        // v is the target's offset from this object, and particle positions are measured against
        // that offset.
        Vector3 v = targetVec - transform.position;


        numParticlesAlive = ps.GetParticles(m_Particles);

        // Change the particle velocity every tick; the same pull applies to every particle.
        float accelerator = speed * totalFrameTime;
        // Example: speed 5 and an average step of 0.02 give 0.1, times 90 is 9, clamped to 1, so
        // velocities are replaced outright; a partial blend only occurs when speed times step is
        // below about 0.011.
        accelerator = Mathf.Clamp( accelerator * 90f, 0f, 1f );

        for (int i = 0; i < numParticlesAlive; i++) {
            Vector3 vDist = v - m_Particles[i].position;
            float dist = vDist.magnitude;

            vDist = vDist.normalized * 10f;

            m_Particles[i].velocity = vDist * accelerator + m_Particles[i].velocity * (1f - accelerator);

            if ( dist < 0.3f ) {
                // Instead of removing the particle here, a tiny remaining lifetime lets the system
                // expire it on its next update.
                m_Particles[i].remainingLifetime = 0.01f;
            }
        }

        // Apply the particle changes to the particle system
        ps.SetParticles(m_Particles, numParticlesAlive);
    }
}
