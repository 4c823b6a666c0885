/*
 * Spins this object each frame about a local axis built from the three speed fields. The rate in
 * degrees per second equals their sum.
 */
using UnityEngine;

namespace General.UnityUtilities
{
    public class Rotate : MonoBehaviour
    {
        public float RotateSpeedX;
        public float RotateSpeedY;
        public float RotateSpeedZ;

        [SerializeField]
        private bool _startRandomized;
        [SerializeField]
        private bool _useUnscaledTime;

        void Awake()
        {
            if (_startRandomized)
            {
                // Gives a random head start worth up to 100 seconds of that rotation, so copies
                // begin at different angles.
                gameObject.transform.Rotate(new Vector3(RotateSpeedX, RotateSpeedY, RotateSpeedZ),
                    UnityEngine.Random.Range(0f, 100f) * (RotateSpeedX + RotateSpeedY + RotateSpeedZ));
            }
        }

        void Update()
        {
            float deltaTime = _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            gameObject.transform.Rotate(new Vector3(RotateSpeedX, RotateSpeedY, RotateSpeedZ),
                deltaTime * (RotateSpeedX + RotateSpeedY + RotateSpeedZ));
        }
    }
}
