/*
 * Builds a run of see-saws in edit mode along local z, alternating rows of one full-width see-saw
 * with rows of two narrower side-by-side ones. The caller runs PrepareForGeneration first, so the
 * list holds the reference see-saw at index 0. It then calls UpdateSeeSawDimensions or
 * UpdateNumSeeSaws, which rebuild the run through Regenerate only when the settings no longer
 * match, and report this through madeChange. Only the reference survives a rebuild; every other
 * see-saw is destroyed and recreated.
 */
using Activity.BallMaze;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SeeSawObstacleSection : MonoBehaviour
{
    [SerializeField] private Transform _seeSawsRoot;
    [SerializeField][Range(10f,100f)] private float _length = 10f;
    [SerializeField][Range(1f, 10f)] private int _numSections = 1;
    [SerializeField] [Range(10f, 50f)] private float _seeSawWidth = 20f;
    [SerializeField] private SeeSaw _seeSawReference;
    /// <summary>
    /// Hidden serialized state kept with the scene: the length last built, and every generated
    /// see-saw with the reference at index 0.
    /// </summary>
    [SerializeField][HideInInspector] private float _currentGeneratedLength = 0f;
    [SerializeField][HideInInspector] private List<SeeSaw> _seeSaws = new List<SeeSaw>();
    const float AlternateWidthModifier = 0.62f;
    
    /// <summary>
    /// Even rows hold one see-saw and odd rows hold two, so 3 sections need 3 + 1 = 4.
    /// </summary>
    int NumSeeSaws => _numSections + Mathf.FloorToInt(_numSections/2f);
 
    public void PrepareForGeneration()
    {
        if (_seeSaws == null)
            _seeSaws = new List<SeeSaw>();
        if (_seeSaws.Count == 0 && _seeSawReference != null)
            _seeSaws.Add(_seeSawReference);
    }

    bool CanUpdate()
    {
        if (Application.isPlaying)
            return false;
        if (_seeSawReference == null)
            return false;
        if (_seeSawsRoot == null)
            return false;

        return true;
    }
    
    public void UpdateSeeSawDimensions(out bool madeChange)
    {
        madeChange = false;
        if (!CanUpdate())
            return;
        if (Mathf.Approximately(_seeSawReference.GetDimensions.x, _seeSawWidth) && Mathf.Approximately(_currentGeneratedLength, _length))
            return;

        Regenerate();
        madeChange = true;
    }

    public void UpdateNumSeeSaws(out bool madeChange)
    {
        madeChange = false;

        if (!CanUpdate())
            return;

        if (_seeSaws.Count == NumSeeSaws)
            return;
        
        Regenerate();
        madeChange = true;
    }
    
    void Regenerate()
    {
        ClearCurrentSeeSaws();
        // A length of 30 over 3 sections gives rows 10 long, centred at z 5, 15 and 25.
        float seeSawLength = _length/_numSections;
        bool isAlternated = false;
        for (int i = 0; i < _numSections; i++)
        {
            if (!isAlternated)
            {
                SeeSaw go;
                if (i == 0)
                    go = _seeSaws[0];
                else
                {
                    go = Instantiate(_seeSawReference, _seeSawsRoot);
                    _seeSaws.Add(go);
                }
                go.transform.localPosition = new Vector3(0,0, seeSawLength/2 + seeSawLength * i);
                go.SetSize(_seeSawWidth, seeSawLength);
                go.SetSeeSawMat(false);
            }
            else
            {
                var goA = Instantiate(_seeSawReference, _seeSawsRoot);
                _seeSaws.Add(goA);
                var goB = Instantiate(_seeSawReference, _seeSawsRoot);
                _seeSaws.Add(goB);
                // Pairs sit at x = ±(width/3 + 0.5): with width 20 they sit at about ±7.17, each
                // 12.4 wide.
                goA.transform.localPosition = new Vector3(_seeSawWidth/3 + 0.5f, 0, seeSawLength/2 + seeSawLength * i);
                goA.SetSize(_seeSawWidth * AlternateWidthModifier, seeSawLength);
                goA.SetSeeSawMat(true);
                goB.transform.localPosition = new Vector3(-_seeSawWidth/3 - 0.5f, 0, seeSawLength/2 + seeSawLength * i);
                goB.SetSize(_seeSawWidth * AlternateWidthModifier, seeSawLength);
                goB.SetSeeSawMat(true);
            }
            isAlternated = !isAlternated;
        }
        _currentGeneratedLength = _length;
    }

    void ClearCurrentSeeSaws()
    {
        if (_seeSaws.Count > 1)
        {
            for (int i = 1; i < _seeSaws.Count; i++)
            {
                if (_seeSaws[i] == null)
                    continue;
                
                
                // DestroyImmediate is used because Destroy is not allowed outside play mode, where
                // this code runs.
                DestroyImmediate(_seeSaws[i].gameObject);
            }
        }
        // Destroyed objects compare equal to null in Unity, so this keeps only index 0.
        _seeSaws = _seeSaws.Where(d => d != null).ToList();
    }
}
