/*
 * Rotates its object about its local Y axis at DegreesPerSecond, scaled by frame time.
 */
using UnityEngine;

namespace Integration;

internal sealed class ConstantSpin : MonoBehaviour
{
    public float DegreesPerSecond;

    private void Update()
    {
        transform.Rotate(0f, DegreesPerSecond * Time.deltaTime, 0f, Space.Self);
    }
}
