using UnityEngine;

namespace UI.Popup
{
    /// <summary>
    /// Base popup: Escape-key close and queue bookkeeping.
    /// </summary>
    public class Popup : MonoBehaviour, IPopup
    {
        public bool IsQueued { get; set; }
        
        private const KeyCode CloseWindowCode = KeyCode.Escape;

        public virtual void Close()
        {
            // Queued popups tell the manager first so the next one can follow.
            if (IsQueued)
            {
                PopupManager.Instance.QueueClose(this);
            }
            
            Destroy(gameObject);
            // Clears the modal flag on every close, even when another modal stays open.
            PlayerMenu.SetModalWindowActive(false);
        }

        protected virtual void OnCloseWindowCodeInput()
        {
            Close();
        }

        /// <summary>
        /// Escape routed by PopupManager to the top popup; by default the same as the close key.
        /// </summary>
        public virtual void OnEscapePressed()
        {
            OnCloseWindowCodeInput();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Key-up rather than key-down, so one press closes one popup.
        /// </summary>
        private void Update()
        {
            // PopupManager, when present, routes Escape to the top popup only (BackButtonController).
            if (Input.GetKeyUp(CloseWindowCode) && PopupManager.Instance == null)
                OnCloseWindowCodeInput();
        }
    }
}
