/*
 * Spawns particle effects where this body collides, tinted by a colour read from a feature-map
 * texture seen through a camera that Start looks up by name. OnCollisionEnter emits a reflected
 * spray at each contact at once through EmitSpray and also queues one stationary particle per
 * emitting contact; OnCollisionStay may queue one more at the contacts' average. Queued requests
 * wait in a backlog that FlushPending emits and clears, together with the hit-limiting boxes, from
 * FixedUpdate every EmitInterval seconds, or on every physics step when LimitHits is off. While
 * LimitHits is on, those boxes cap how many contacts in one area emit between flushes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AmbientAudio
{
    public class ContactParticles : MonoBehaviour
    {
        public float intensity = 2.0f;
        public Camera ViewCamera;
        public FeatureMapTexture FeatureMapSource;
        /// <summary>
        /// Fixed-time point at which FixedUpdate next flushes; FlushPending sets it EmitInterval
        /// ahead.
        /// </summary>
        float featureMapCallTime;
        public float BoundsSize = 2.0f;
        public float EmitInterval = 0.02f;
        public ParticleEmitter Emitter;
        public int MaxHitsPerArea = 1;
        public bool LimitHits = true;
        /// <summary>
        /// Hit-limiting boxes of edge BoundsSize centred on earlier contacts; m_AABBCountVector
        /// holds the hit count for the box at the same index, so both lists are added to together
        /// and cleared together.
        /// </summary>
        List<Bounds> m_AABBVector = new List<Bounds>();
        List<int> m_AABBCountVector = new List<int>();
        /// <summary>
        /// Stationary particles waiting to be emitted by FlushPending.
        /// </summary>
        List<SprayRequest> m_VectorBacklog = new List<SprayRequest>();



        /// <summary>
        /// Emits a cone of particles from pos along dir, more and wider the faster dir is: for a
        /// magnitude of 10, amount is (int)(20*10*0.1)+10 = 30 particles, each offset up to maxDist
        /// = 2 per axis, and speedStrength is Clamp(1, 0.1, 1)*0.5 = 0.5.
        /// </summary>
        protected void EmitSpray(Vector3 pos, Vector3 dir, Color32 color)
        {
            int particleCount = 20;

            float mag = dir.magnitude;
            int amount = (int) (particleCount * mag * 0.1f) + 10;
            Vector3 nDir = dir * (1.0f / mag);
            // right is horizontal and perpendicular to nDir, and up is perpendicular to both,
            // giving a frame in which the random offsets spread the cone around dir.
            Vector3 right = new Vector3(nDir.z, 0.0f, - nDir.x);
            Vector3 up = Vector3.Cross(nDir, right);
            float maxDist = mag * 0.2f;

            // speed also scales the particle velocity.
            float speedStrength = Mathf.Clamp(mag*0.1f, 0.1f, 1.0f) * 0.5f;
            // Alpha is out of 255, so sprays are slightly translucent.
            color.a = 200;
            for (int i = 0; i < amount; i++)
            {
                float minSize = Random.Range(0.05f, 0.2f);
                float maxSize = Random.Range(1.5f, 3.5f);

                Vector3 offsetDir = right*Random.Range(-maxDist, maxDist)
                                  + up*Random.Range(-maxDist, maxDist)
                                  + nDir*Random.Range(-maxDist, maxDist);
                Vector3 particleDir = dir + offsetDir;
                // Squaring a uniform value and subtracting it from one skews sizeRnd towards 1, so
                // most particles keep near full speed; the added 0.01 keeps the speed above zero.
                float sizeRnd = 1.0f - Mathf.Pow(Random.Range(0,1f), 2); // 0 .. 1
                particleDir *= speedStrength * sizeRnd + 0.01f;
                // emphasize horizontal movment
                if (particleDir.y > 0) {
                    particleDir.y = particleDir.y * 0.5f;
                }

                // minSize and maxSize go into Emit's size and energy arguments, so the second
                // range sets the particle lifetime.
                Emitter.Emit(pos, particleDir, minSize, maxSize, color);
            }
        }

        /// <summary>
        /// Emits every queued request with the values it was built with, then resets the backlog
        /// and the hit-limiting boxes so a new interval starts with every area open, and schedules
        /// the next flush.
        /// </summary>
        public void FlushPending()
        {
            foreach (SprayRequest emissionSpot in m_VectorBacklog)
                Emitter.Emit(emissionSpot.Position, emissionSpot.Velocity, emissionSpot.Size, emissionSpot.Energy, emissionSpot.Color);

            m_VectorBacklog.Clear();
            m_AABBVector.Clear();
            m_AABBCountVector.Clear();
            featureMapCallTime = Time.fixedTime + EmitInterval;
        }

        public void FixedUpdate()
        {
            // With LimitHits off, the backlog is emitted on every physics step.
            if (LimitHits == false || featureMapCallTime <= Time.fixedTime)
                FlushPending();
        }

        /// <summary>
        /// Maps pos through ViewCamera into viewport space, scales it to a texel of the feature map
        /// and reads it, then blends towards the source's BlendColor by BlendFactor. Alpha8 maps
        /// become grey from their alpha; other formats are brightened by 0.2 per channel. Alpha is
        /// forced to 1, and white is returned when the camera or source is missing.
        /// </summary>
        protected Color SampleFeatureColor(Vector3 pos)
        {
            if (ViewCamera == null || FeatureMapSource == null)
                return Color.white;
            // The viewport is treated as square before the conversion.
            ViewCamera.aspect = 1;
            Texture2D colorRefTex = FeatureMapSource.FeatureMap;
            Vector3 featureMapPos = ViewCamera.WorldToViewportPoint(pos);
            int mapX = (int) (featureMapPos.x*colorRefTex.width);
            int mapY = (int) (featureMapPos.y*colorRefTex.height);
            Color colormap = colorRefTex.GetPixel(mapX, mapY);

            colormap = Color.Lerp(colormap, FeatureMapSource.BlendColor, FeatureMapSource.BlendFactor);
            if (colorRefTex.format == TextureFormat.Alpha8)
            {
                colormap.r = colormap.a;
                colormap.g = colormap.a;
                colormap.b = colormap.a;
            }
            else
            {
                colormap.r += 0.2f;
                colormap.g += 0.2f;
                colormap.b += 0.2f;
            }
            colormap.a = 1.0f;
            return colormap;
        }

        public void OnCollisionEnter(Collision collision)
        {
            if (Emitter == null)
                return;

            float minTime = 0.0f;
            float minSize = 6f;
            float maxSize = 5f;

            if (collision.relativeVelocity.magnitude > minTime)
            {
                // Average of all contact points, the single spot where the colour is sampled for
                // this collision.
                Vector3 pos = Vector3.zero;
                foreach (ContactPoint contact in collision.contacts) {
                    pos += contact.point;
                }
                pos *= (1.0f / collision.contacts.Length);
                Color colormap = SampleFeatureColor(pos);

                // color is brightened by 0.025 for each emitting contact and is not reset inside
                // the loop, so the third spray is 0.075 brighter than the sample.
                Color color = colormap;
                foreach (ContactPoint contact in collision.contacts)
                {
                    // AABB optimization
                    if (LimitHits)
                    {
                        bool addVector = true;
                        bool printEnabled = true;
                        // The first box holding the point takes the hit. A point in no box creates
                        // a box with count 1 and emits; a point inside a box raises its count and
                        // emits only while that count stays below MaxHitsPerArea, so with the
                        // default of 1 only the first contact per area emits until the next flush.
                        for (int i = 0; i < m_AABBVector.Count; i++)
                        {
                            Bounds aabb = m_AABBVector[i];
                            if (aabb.Contains(contact.point))
                            {
                                addVector = false;
                                m_AABBCountVector[i] += 1;
                                if (m_AABBCountVector[i] >= MaxHitsPerArea)
                                    printEnabled = false;
                                break;
                            }
                        }
                        if (addVector)
                        {
                            m_AABBVector.Add(new Bounds(contact.point, new Vector3(BoundsSize, BoundsSize, BoundsSize)));
                            m_AABBCountVector.Add(1);
                        }
                        if (!printEnabled)
                            continue;
                    }

                    // get reflect direction
                    Vector3 reflVec = Vector3.Reflect(collision.relativeVelocity, contact.normal);

                    color.r += 0.025f;
                    color.g += 0.025f;
                    color.b += 0.025f;

                    // The spray leaves along the relative velocity mirrored about the contact
                    // normal.
                    EmitSpray(contact.point, reflVec, color);

                    float leng = reflVec.magnitude;
                    Color decalColor = colormap;
                    // Queued alpha grows with the reflected speed at 10*0.004 = 0.04 per unit, so
                    // a speed of 5 with intensity 2 gives 0.4.
                    decalColor.a = 10f * leng * 0.004f * intensity;

                    // The queued particle sits 0.3 above the contact with no velocity, with size 5
                    // and energy 6 from the locals above.
                    m_VectorBacklog.Add(new SprayRequest()
                        {
                            Position = contact.point + Vector3.up * 0.3f,
                            Velocity = Vector3.zero,
                            Size = maxSize,
                            Energy = minSize,
                            Color = decalColor
                        });
                }
            }
        }

        public void OnCollisionStay(Collision collision)
        {
            if (Emitter == null)
                return;
            float minTime = 6f;
            float minSize = 5f;

            Vector3 pos = Vector3.zero;
            float relativeVelocity = 0f;

            // Tests the other collider's transform position, not the contacts; if it lies in any
            // box this call does nothing, otherwise a new box is claimed, so at most one queued
            // particle per area per flush interval comes from here.
            if (LimitHits)
            {
                for (int i = 0; i < m_AABBVector.Count; i++)
                {
                    if (m_AABBVector[i].Contains(collision.transform.position))
                        return;
                }
                m_AABBVector.Add(new Bounds(collision.transform.position, new Vector3(BoundsSize, BoundsSize, BoundsSize)));
                m_AABBCountVector.Add(1);
            }

            // get average position (maybe superflous due to AABB opt.) and relative velocity
            foreach (ContactPoint contact in collision.contacts)
            {
                pos += contact.point;
                // The same relative velocity magnitude is added once per contact, so after
                // dividing by the contact count relativeVelocity equals that magnitude.
                relativeVelocity += collision.relativeVelocity.magnitude;
            }

            float invLength = 1.0f / collision.contacts.Length;
            pos *= invLength;
            relativeVelocity *= invLength;

            float randomValue = Random.Range(0.0f, 1.0f);
            // About three in ten calls queue a particle, and only above a speed of 0.1.
            if (randomValue < 0.3 && relativeVelocity > 0.1)
            {
                // Size scales from 0.5 to 5 with the speed clamped to 0.1..1; alpha is
                // 0.02*speed*intensity, e.g. 0.04 at speed 1 with intensity 2.
                float velocityX = Mathf.Clamp(relativeVelocity, 0.1f, 1.0f);
                Color color = SampleFeatureColor(pos);
                color.a = 5 * relativeVelocity * 0.004f * intensity;

                m_VectorBacklog.Add(new SprayRequest()
                    {
                        Position = pos + Vector3.up*0.3f,
                        Velocity = Vector3.zero,
                        Size = minSize*velocityX,
                        Energy = minTime,
                        Color = color
                    });
            }
        }

        public void Start()
        {
            // Found components replace whatever was assigned in the inspector; if no object has
            // that name the fields stay as they were.
            GameObject go = GameObject.Find("CameraFeatureMap");
            if (go)
            {
                ViewCamera = go.GetComponent<Camera>();
                FeatureMapSource = go.GetComponent<FeatureMapTexture>();
            }
        }

        /// <summary>
        /// Arguments for one deferred Emit call, kept in the backlog until FlushPending.
        /// </summary>
        public class SprayRequest
        {
            public Color Color;
            public float Energy;
            public Vector3 Position;
            public float Size;
            public Vector3 Velocity;
        }
    }
}
