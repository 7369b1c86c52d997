using UnityEngine;

public class OrientationConfigurator : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        // AutoRotation follows the flags above, so only the two portrait orientations are used.
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
}
