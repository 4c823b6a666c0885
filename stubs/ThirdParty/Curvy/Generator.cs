// Stand-in for Curvy's mesh and object generator (FluffyUnderware.Curvy.Generator: CurvyGenerator, CGModule,
// CGBoundsGroup; .Modules: InputSplinePath, BuildVolumeSpots, CreateGameObject): the settings the callers
// read and write; it draws and builds nothing.
using System.Collections.Generic;
using FluffyUnderware.DevTools;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public class CurvyGenerator : MonoBehaviour
    {
        /// <summary>Asks the generator to rebuild its output from its modules' current settings.</summary>
        public void Refresh(bool forceUpdate = false)
        {
        }
    }

    public class CGModule : MonoBehaviour
    {
        public CurvyGenerator Generator => GetComponentInParent<CurvyGenerator>();
    }

    public class CGBoundsGroup
    {
        public FloatRegion SpaceAfter;
        public FloatRegion TranslationX;
    }

    public class CGGameObjectResourceCollection
    {
        public List<Transform> Items = new List<Transform>();
    }
}

namespace FluffyUnderware.Curvy.Generator.Modules
{
    public class InputSplinePath : CGModule
    {
        public CurvySpline Spline;

        /// <summary>The control point the used part of the spline starts at; null for the spline's start.</summary>
        public CurvySplineSegment StartCP { get; private set; }

        /// <summary>The control point the used part of the spline ends at; null for the spline's end.</summary>
        public CurvySplineSegment EndCP { get; private set; }

        public void SetRange(CurvySplineSegment startCP, CurvySplineSegment endCP)
        {
            StartCP = startCP;
            EndCP = endCP;
        }
    }

    public class BuildVolumeSpots : CGModule
    {
        public List<CGBoundsGroup> Groups = new List<CGBoundsGroup>();
    }

    public class CreateGameObject : CGModule
    {
        public CGGameObjectResourceCollection GameObjects = new CGGameObjectResourceCollection();
    }
}
