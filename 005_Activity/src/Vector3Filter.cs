/*
 * Zeroes the components of a vector that are switched off; it is serializable, so the switches can
 * be set in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class Vector3Filter
{
    public bool useX = true;
    public bool useY = true;
    public bool useZ = true;

    public Vector3Filter()
    {
    }

    public Vector3Filter(bool useX, bool useY, bool useZ)
    {
        this.useX = useX;
        this.useY = useY;
        this.useZ = useZ;
    }

    public Vector3 Filter(Vector3 target)
    {
        // Vector3 is a struct, so the argument is changed only as a copy.
        var source = target;

        if (!this.useX) source.x = 0f;
        if (!this.useY) source.y = 0f;
        if (!this.useZ) source.z = 0f;

        return source;
    }
}
