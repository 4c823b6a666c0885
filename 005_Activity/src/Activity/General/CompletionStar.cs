/*
 * Shows a star object with a pop-in scale animation when Complete is called, and ignores further
 * calls until Reset hides the star and clears the flag.
 */
using DG.Tweening;
using UnityEngine;

namespace Activity.General
{
  public class CompletionStar : MonoBehaviour
  {
    [SerializeField] private GameObject _completeStar;

    private bool _completed;
    public bool Completed => _completed;

    private void Awake()
    {
      _completeStar.gameObject.SetActive(false);
    }

    public void Complete()
    {
      if (Completed)
      {
        return;
      }

      _completeStar.gameObject.SetActive(true);
      // From() grows the star from zero up to its current scale, and SetUpdate(true) keeps the
      // tween running when Unity's time scale is zero.
      _completeStar.transform.DOScale(Vector3.zero, 0.4f).From().SetEase(Ease.OutBack).SetUpdate(true);

      _completed = true;
    }
    
    public void Reset()
    {
      _completeStar.gameObject.SetActive(false);
      _completed = false;
    }
  }
}
