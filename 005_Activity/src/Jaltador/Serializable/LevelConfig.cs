/*
 * One level setting as a pair of type and value strings, serializable by Unity and convertible to
 * and from the portal's WCFLevelConfiguration; built from a null WCF object it keeps both strings
 * null.
 */
using System;
using Activity.Configs;
using OBTENEX.Portal.Contract.WCFModels;
using JetBrains.Annotations;
using UnityEngine;

namespace Jaltador.Serializable
{
    [System.Serializable]
    public class LevelConfig
    {
        [SerializeField] [UsedImplicitly] private string _type;
        public string Type => _type;

        [SerializeField] [UsedImplicitly] private string _value;
        public string Value
        {
            get => _value;
            set => _value = value;
        }
        
        public LevelConfig()
        {
            
        }
        
        public LevelConfig(string name, string value)
        {
            _type = name;
            _value = value;
        }
        
        public LevelConfig(WCFLevelConfiguration wcf)
        {
            if (wcf == null)
                return;

            _type = wcf.Type;
            Value = wcf.Value;
        }

        public WCFLevelConfiguration ToWCF()
        {
            // Both strings are copied as they are, so a null type or value goes out as null.
            var config = new WCFLevelConfiguration { Type = _type, Value = this.Value };
            return config;
        }
    }
}
