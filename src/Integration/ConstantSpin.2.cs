/*
 * Rotates its GameObject about its local Y axis at a steady, frame-rate-independent rate.
 */
using UnityEngine;

namespace Integration
{
    internal sealed class ConstantSpin : MonoBehaviour
    {
        public float DegreesPerSecond;

        void Update() => transform.Rotate(0f, DegreesPerSecond * Time.deltaTime, 0f);
    }
}
