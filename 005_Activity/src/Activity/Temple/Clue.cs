/*
 * Asset for one temple clue, pairing a material that ClueSolutionImage puts on its decal projector
 * with a sprite that ClueObject shows in its UI image.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Activity.Temple
{
    [CreateAssetMenu(fileName = "Clue", menuName = "Jaltador/Temple/Clue", order = 0)]
    public class Clue : ScriptableObject
    {
        [SerializeField] private Material _material;
        [SerializeField] private Sprite _sprite;

        public Material Material
        {
            get => _material;
            set => _material = value;
        }

        public Sprite Sprite
        {
            get => _sprite;
            set => _sprite = value;
        }
    }
}
