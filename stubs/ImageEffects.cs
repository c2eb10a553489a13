// STAND-IN for the standard asset UnityStandardAssets.ImageEffects.Grayscale: a camera behaviour
// that the game only switches on and off. It renders nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Grayscale : MonoBehaviour
    {
    }
}
