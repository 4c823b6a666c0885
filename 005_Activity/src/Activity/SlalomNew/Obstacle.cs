/*
 * A marker component: colliders under it make the player rewind on contact.
 */
using UnityEngine;

namespace Activity.SlalomNew
{
    public class Obstacle : MonoBehaviour
    {
    }
}
