/*
 * Plays the clip matching an answer result as a one-shot on a shared audio source, so overlapping
 * answer sounds don't stop each other; an undefined enum value throws.
 */
using System;
using UnityEngine;

namespace Activity.Temple
{
    public class PuzzleAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField] private AudioClip _correctClip;
        [SerializeField] private AudioClip _incorrectClip;
        [SerializeField] private AudioClip _failedClip;
        [SerializeField] private AudioClip _solvedClip;

        public void HandleAnswer(AnswerResult result)
        {
            var clip = result switch
            {
                AnswerResult.Correct => _correctClip,
                AnswerResult.Incorrect => _incorrectClip,
                AnswerResult.Failed => _failedClip,
                AnswerResult.Solved => _solvedClip,
                _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
            };
            _audioSource.PlayOneShot(clip);
        }
    }
}
