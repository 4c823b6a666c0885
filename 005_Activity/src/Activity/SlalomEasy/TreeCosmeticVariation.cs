using UnityEngine;

namespace Activity.SlalomEasy
{
    public class TreeCosmeticVariation : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            // Randomly mirrors depth on about half the trees for variety.
            transform.localScale = new Vector3(1, 1, Random.Range(0f,1f) < 0.5f ? -1 : 1);
        }
    }
}
