/*
 * Stretches the paddle's scaled part: its y scale becomes the length, and it is placed that far
 * along local +z, for example (0, 0, 3) for 3.
 */
using UnityEngine;

public class Paddle : MonoBehaviour
{
    [SerializeField] private Transform _scaledPaddlePart;
    
    public void SetPaddleLength(float length)
    {
        Vector3 scale = _scaledPaddlePart.localScale;
        scale.y = length;
        _scaledPaddlePart.localScale = scale;

        _scaledPaddlePart.localPosition = Vector3.forward * length;
    }
}
