/*
 * isOver raycasts every EventSystem raycaster at the current mouse position and reports whether
 * anything was hit, creating new event data and a result list on each read.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MouseOverFix : NonPersistentSingleton<MouseOverFix>
{
    public bool isOver
    {
        get
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, results);

            if (results.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
