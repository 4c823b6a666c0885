/*
 * Manages the named-pipe client components used to exchange messages with another process on
 * Windows. As a singleton, its Awake adds a write-pipe component and then a read-pipe component to
 * its own GameObject, but only on Windows. Other code sends through SendUnityIsActiveMessage and
 * listens for incoming lines through ReadPipeClient.OnMessageReceived.
 */
using General;
using General.Globals;

namespace BrowserApp
{
    public class BrowserAppCommunicator : Singleton<BrowserAppCommunicator>
    {
        /// <summary>
        /// Shared static parser, created once when the class is first used and reachable without an
        /// instance.
        /// </summary>
        public static readonly StartupArgsParser StartupArgsParser = new StartupArgsParser();

        public BrowserAppReadPipeClient ReadPipeClient { get; private set; }
        private BrowserAppWritePipeClient _writePipeClient;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Browser App Pipes are only currently needed for Windows
            if (ApplicationValvotix.IsWindows)
            {
                InitializeWritePipe();
                InitializeReadPipe();
            }
        }
        
        /// <summary>
        /// On platforms other than Windows, Awake never assigns _writePipeClient, so this may only
        /// be called on Windows after Awake has run.
        /// </summary>
        public void SendUnityIsActiveMessage()
        {
            _writePipeClient.SendMessage(Message.UnityIsActive);
        }

        private void InitializeWritePipe()
        {
            _writePipeClient = this.gameObject.AddComponent<BrowserAppWritePipeClient>();
        }

        private void InitializeReadPipe()
        {
            ReadPipeClient = this.gameObject.AddComponent<BrowserAppReadPipeClient>();
        }
    }
}
