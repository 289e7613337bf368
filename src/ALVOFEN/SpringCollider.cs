/*
 * A sphere of the given radius around an assigned transform, drawn as green solid and wire gizmos
 * only while that transform is set.
 */
using System;
using UnityEngine;

namespace ALVOFEN
{
    [Serializable]
    public class SpringCollider
    {
        public Transform transform;
        public float Radius = 0.5f;

        public void DrawDebug()
        {
            if (transform)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawSphere(transform.position, Radius);
                Gizmos.DrawWireSphere(transform.position, Radius);
            }
        }
    }
}
