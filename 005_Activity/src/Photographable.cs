/*
 * Registers each photographable subject by name in a shared static table on Awake, and raises
 * PhotographedEvent when Photographed is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

    public class Photographable : General.ValvotixMonoBehaviour
    {
        [SerializeField] string _subjectName = "Default";

        public string SubjectName => _subjectName;

        public static Dictionary<string, Photographable> AllPhotographables => _allPhotographables;

        static readonly Dictionary<string, Photographable> _allPhotographables = new Dictionary<string, Photographable>();

        public Action<Photographable> PhotographedEvent = (Photographable p) =>{};
        protected override void Awake()
        {
            base.Awake();
            // Names are unique keys: a second object with the same name, including the shared
            // default, only logs an error and is left out of the table, so the first one keeps the
            // name.
            if (_allPhotographables.ContainsKey(_subjectName) == false)
            {
                _allPhotographables.Add(_subjectName, this);
            }
            else
            {
                Debug.LogError("Photographable: " + _subjectName + " Already exists on map!");
            }
        }

        public void Photographed()
        {
            PhotographedEvent.Invoke(this);
        }
    }
