// Stand-in for Unity's Standard Assets image effect MotionBlur (UnityStandardAssets.ImageEffects), a camera
// component: nothing is rendered here, so it only keeps whether it is on.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class MotionBlur : Behaviour { }
}
