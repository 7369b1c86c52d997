/*
 * Stops the parent ScrollRect while a module is dragged and tweens this object back to its stored
 * position, with y zeroed, over 0.5 s. When no drag is active, scrolling stays off while the
 * first-time flow forces a module info tap.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ModuleScrollRectStopper : MonoBehaviour
{
    bool _lastDrag = false;
    Vector3 _keepPos;

    void Update() {
        if(UI.ModuleUIHandler.Instance.IsDraggingModule) {
            // Acts only on the frame the drag starts, so the tween isn't restarted every frame.
            if(UI.ModuleUIHandler.Instance.IsDraggingModule != _lastDrag) {
                GetComponentInParent<ScrollRect>().enabled = false;
                transform.DOLocalMove(_keepPos, 0.5f).Play();
            }
        }
        _lastDrag = UI.ModuleUIHandler.Instance.IsDraggingModule;
        
        if(!UI.ModuleUIHandler.Instance.IsDraggingModule) {
            GetComponentInParent<ScrollRect>().enabled = !FirstTimeFlow.Instance.data.forceModuleInfoTap;
        }
    }

    public void ModuleButtonDown() {
        // Must run before the drag starts, because the tween on drag start returns to this stored
        // position.
        _keepPos = transform.localPosition;
        _keepPos.y = 0f;
    }
}
