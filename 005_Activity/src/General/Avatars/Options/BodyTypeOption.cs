/*
 * Asset pairing one AvatarBodyType with its skin tones. AvatarModifier falls back to index 0, and
 * AvatarSaveData defaults to index 2 when there are more than two tones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace General.Avatars.Options
{
    [CreateAssetMenu(fileName = "BodyTypeOption", menuName = "Jaltador/Avatar/BodyTypeOption", order = 0)]
    public class BodyTypeOption : ScriptableObject
    {
        [SerializeField] private AvatarBodyType _bodyType;
        [SerializeField] private List<SkinToneOption> _skinTones;

        public AvatarBodyType BodyType
        {
            get => _bodyType;
            set => _bodyType = value;
        }

        public List<SkinToneOption> SkinTones
        {
            get => _skinTones;
            set => _skinTones = value;
        }
    }
}
