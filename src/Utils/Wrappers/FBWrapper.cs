/*
 * Wraps Facebook SDK start-up so FB.Init is called once while callers can ask repeatedly.
 * Callbacks arriving before completion are queued and all run when the SDK reports back; later
 * calls run their callback at once.
 */
using System.Collections.Generic;
using Facebook.Unity;

namespace Utils.Wrappers
{
    public class FBWrapper
    {
        public bool IsInitialized { get; private set; }
        public bool InitializeStarted { get; private set; }
        
        private readonly List<InitDelegate> _onInitCompleteDelegates = new List<InitDelegate>();

        public void Init(
            InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            if (IsInitialized)
            {
                onInitComplete?.Invoke();
                return;
            }
            
            // A null callback is queued as well; it is skipped when the queue is run.
            _onInitCompleteDelegates.Add(onInitComplete);

            if (InitializeStarted)
            {
                return;
            }
            
            FB.Init(OnInitComplete, onHideUnity, authResponse);
            InitializeStarted = true;
        }

        private void OnInitComplete()
        {
            // Taken from the SDK, so after a failed start IsInitialized stays false and the next
            // Init calls FB.Init again.
            IsInitialized = FB.IsInitialized;
            InitializeStarted = false;

            foreach (var item in _onInitCompleteDelegates)
            {
                item?.Invoke();
            }
            
            // Cleared after the loop so every queued callback runs once and later calls begin with
            // an empty queue.
            _onInitCompleteDelegates.Clear();
        }
    }
}
