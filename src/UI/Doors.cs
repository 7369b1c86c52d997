/*
 * Runs a door transition that closes over the view, shows a random localized tip, and then either
 * loads a new scene or runs a callback before opening again. Each close method stores its target
 * and plays "DoorsClose". If the doors are already shut, it calls OnClose directly instead.
 * OnClose and OnOpen, which DoorAnimatorCallback also forwards to, are the only places that change
 * m_isOpen. After a scene finishes loading, a SceneChangedEvent is sent. A slot stored by
 * CloseChangeAndOpenSlot can be read once through TryToOpenSlot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{

    public class Doors : BehaviourSingleton<Doors>
    {
        [SerializeField] private List<string> m_tips;
        [SerializeField] private Text m_text;
        [SerializeField] private Animator m_animator;

        private string m_newScene;
        private System.Action m_callback;
        public Action m_endClose;

        /// <summary>
        /// This stays true while the close animation plays and turns false only in OnClose.
        /// </summary>
        private bool m_isOpen = true;
        /// <summary>
        /// Set by every close request and cleared by Open. A second close request during a close
        /// keeps the tip already shown.
        /// </summary>
        private bool m_isClosing = false;

        private bool m_hasSlotToOpen = false;
        private int m_slotToOpen = 0;

        public bool IsOpen
        {
            get { return m_isOpen; }
        }

        public void CloseChangeAndOpenSlot(string scene, int slot)
        {
            m_callback = null;
            m_newScene = scene;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    // Random.Range with int arguments excludes the upper bound, so the index is 0
                    // to Count-1. An empty tip list throws here.
                    m_text.text = Localizer.Instance.Convert(m_tips[UnityEngine.Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;

            m_hasSlotToOpen = true;
            m_slotToOpen = slot;
        }

        public void CloseAndChangeScene(string scene, Action onComplete = null)
        {
            m_callback = null;
            m_newScene = scene;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    if ( Localizer.Instance != null )
                    {
                        m_text.text = Localizer.Instance.Convert(m_tips[UnityEngine.Random.Range(0, m_tips.Count)]);
                    }
                }
                    
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;

            // onComplete runs as soon as the close starts, not after the doors shut or the scene
            // loads.
            onComplete?.Invoke();
        }

        public void CloseWithCallback(Action callback)
        {
            m_callback = callback;
            m_newScene = string.Empty;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Localizer.Instance.Convert(m_tips[UnityEngine.Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        /// <summary>
        /// If OnClose has not happened yet, this only marks the doors open. Otherwise it plays the
        /// open animation and invokes m_endClose straight away.
        /// </summary>
        public void Open()
        {
            m_isClosing = false;

            if (m_isOpen)
            {
                OnOpen();
            }
            else
            {
                m_animator.Play("DoorsOpen");
                m_endClose?.Invoke();
            }
        }

        public void OnOpen()
        {
            m_isOpen = true;
        }

        public void OnClose()
        {
            PopupManager.Instance.HideLoadPopup();

            m_isOpen = false;

            if (!string.IsNullOrEmpty(m_newScene))
            {
                DebugWrapper.Log("change scene to " + m_newScene);
                StartCoroutine(ChangeSceneRoutine(m_newScene));
                // Cleared right after the load starts so that a later OnClose does not load the
                // same scene again.
                m_newScene = string.Empty;
            }
            m_callback?.Invoke();
        }

        IEnumerator ChangeSceneRoutine(string newScene)
        {
            // SceneChangedEvent is sent only after the asynchronous load has completed.
            yield return SceneManager.LoadSceneAsync(newScene);

            EventManager.Send(new SceneChangedEvent() { scene = newScene });
        }

        /// <summary>
        /// Returns the stored slot once. After that it returns -1 until the next
        /// CloseChangeAndOpenSlot.
        /// </summary>
        public int TryToOpenSlot()
        {
            if (m_hasSlotToOpen)
            {
                m_hasSlotToOpen = false;
                return m_slotToOpen;
            }
            return -1;
        }

        internal void Close()
        {
            m_callback = null;
            m_newScene = string.Empty;

            if (m_isOpen)
            {
                if (!m_isClosing)
                {
                    m_text.text = Localizer.Instance.Convert(m_tips[UnityEngine.Random.Range(0, m_tips.Count)]);
                }
                m_animator.Play("DoorsClose");
            }
            else
            {
                OnClose();
            }

            m_isClosing = true;
        }

        public class SceneChangedEvent : EventManager.IEvent
        {
            public string scene;
        }
    }
}
