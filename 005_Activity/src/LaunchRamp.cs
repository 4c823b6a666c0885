/*
 * Ramp obstacle that pushes the ball along a reference direction and lights a row of indicator
 * sprites one at a time, stepping every 0.15 s. In edit mode, UpdateRampAngle tilts and lowers the
 * ramp mesh to match the serialized launch angle. Difficulty has no effect on it.
 */
using System.Collections.Generic;
using Activity.BallMaze;
using UnityEngine;

public class LaunchRamp : BallReactTerrain
{
    [SerializeField, Range(MinLaunchAngle, MaxLaunchAngle)] 
    private float _launchAngle = MinLaunchAngle;
    [SerializeField, Range(80f, 300f)]
    private float _launchForce = 100f;
    [SerializeField] private Transform _launchDirectionReference;

    [SerializeField] private MeshRenderer _rampMesh;

    [SerializeField] private List<SpriteRenderer> _indicators = new List<SpriteRenderer>();
    [SerializeField] private Color _onIndicatorColor = Color.yellow;
    
    private const float MinLaunchAngle = 15f;
    private const float MaxLaunchAngle = 25f;
    private const float IndicatorTimerSpeed = 0.15f;
    private float _indicatorTimer;
    private int _activeIndicator;
    
    private const float MinYPos = -1f;
    private const float MaxYPos = 0f;
    
    public override void TerrainEffect(BallMazeSphere ball)
    {
        // Applied with the default force mode once per call, with magnitude _launchForce along the
        // reference's forward axis.
        ball.Rigidbody.AddForce(_launchDirectionReference.forward * _launchForce);
    }

    protected override void Awake()
    {
        base.Awake();

        // Lights indicator 0 straight away rather than waiting for the first tick.
        _indicatorTimer = IndicatorTimerSpeed;
        ColorActiveIndicator();
    }

    public override void SetDifficulty(float difficultyRatio) {}
    
    private void Update()
    {
        RunIndicatorTimer();
    }

    void RunIndicatorTimer()
    {
        _indicatorTimer -= Time.deltaTime;

        if (_indicatorTimer < 0f)
        {
            _indicatorTimer = IndicatorTimerSpeed;
            _activeIndicator++;
            
            // Wraps back to the first sprite. With an empty list the index stays 0 and nothing is
            // coloured.
            if (_activeIndicator >= _indicators.Count)
            {
                _activeIndicator = 0;
            }
            
            ColorActiveIndicator();
        }
    }

    void ColorActiveIndicator()
    {
        for (int i = 0; i < _indicators.Count; i++)
        {
            _indicators[i].color = (i == _activeIndicator) ? _onIndicatorColor : Color.white;
        }
    }

    /// <summary>
    /// True only in edit mode and with both the mesh and direction references assigned.
    /// </summary>
    bool CanUpdate()
    {
        if (Application.isPlaying)
        {
            return false;
        }

        if (_rampMesh == null)
        {
            return false;
        }

        if (_launchDirectionReference == null)
        {
            return false;
        }

        return true;
    }
    
    public void UpdateRampAngle(out bool madeChange)
    {
        madeChange = false;
        
        if (!CanUpdate())
        {
            return;
        }
        
        // The mesh stores the angle as a negative x rotation. Nothing is written when it already
        // matches.
        if (Mathf.Approximately(-_rampMesh.transform.localEulerAngles.x, _launchAngle))
        {
            return;
        }

        // 10 is the span between MaxLaunchAngle and MinLaunchAngle, so 15° to 25° maps to y from
        // -1 to 0. For example, 20° gives ratio 0.5 and y = -0.5.
        float ratio = (_launchAngle - MinLaunchAngle) / 10f;
        
        float newY = Mathf.Lerp(MinYPos, MaxYPos, ratio);
        _rampMesh.transform.localEulerAngles = new Vector3(-_launchAngle, 0f, 0f);
        _rampMesh.transform.localPosition = new Vector3(0f, newY, 0f);
        madeChange = true;
    }
}
