/*
 * Plays a clip, looped and without sound, inside the serialized RawImage. The first PlayVideo call
 * attaches a VideoPlayer to the image's GameObject and routes its output through a 1280x720 render
 * texture. Later calls reuse both and only swap the clip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UI.Agenda
{
    public class SimpleVideoDisplay : MonoBehaviour
    {
        [SerializeField] private RawImage _videoDisplay;

        private VideoPlayer _videoPlayer;
        private RenderTexture _renderTex;

        public void PlayVideo(VideoClip clip)
        {
            // Setup runs even for a null clip, so the player and texture exist after the first
            // call either way.
            PrepareVideoPlayer();

            if (!clip)
            {
                return;
            }
          
            _videoPlayer.clip = clip;
            _videoPlayer.Play();
        }
        
        private void PrepareVideoPlayer()
        {
            if (_videoPlayer != null)
            {
                return;
            }

            _videoPlayer = _videoDisplay.gameObject.AddComponent<VideoPlayer>();
            _videoPlayer.playOnAwake = false;
            _videoPlayer.waitForFirstFrame = true;
            _videoPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            _videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            _videoPlayer.isLooping = true;

            _renderTex = new RenderTexture(1280, 720, 32, RenderTextureFormat.ARGB32);
            _renderTex.Create();
            _videoPlayer.targetTexture = _renderTex;
            _videoDisplay.texture = _renderTex;
        }
    }
}
